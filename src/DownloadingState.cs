/// <summary>
/// The download progress of a mode or loader. Mode.IsDownloading treats all but Idle, Finished and Failed as downloading.
/// </summary>
public enum DownloadingState
{
	None,
	Idle,
	XmlData,
	ImageData,
	ModelData,
	HeroModelData,
	Finished,
	Failed,
}
