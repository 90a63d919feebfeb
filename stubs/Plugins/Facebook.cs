// Stand-in for the Facebook.Unity SDK (sign-in): never logged in; a login answers with an error and nothing is posted.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool _isUnityShown);
	public delegate void FacebookDelegate<T>(T _result) where T : IResult;

	public enum HttpMethod { POST }

	public interface IResult
	{
		string Error { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult { }

	public class ResultBase : IResult
	{
		public string Error { get; private set; }

		public ResultBase(string _error)
		{
			Error = _error;
		}
	}

	class ErrorResult : ResultBase, ILoginResult, IGraphResult
	{
		public ErrorResult(string _error) : base(_error) { }
	}

	public static class FB
	{
		const string NotAvailable = "Sign-in is not available";

		public static bool IsLoggedIn
		{
			// Always false here, unlike the Facebook SDK, where it reports whether a user session
			// exists.
			get { return false; }
		}

		public static void Init(InitDelegate _onInit, HideUnityDelegate _onHideUnity = null, string _authResponse = null)
		{
			Debug.Log("[FB] Init");
			if (_onInit != null) _onInit();
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> _permissions, FacebookDelegate<ILoginResult> _callback = null)
		{
			Debug.Log("[FB] LogInWithPublishPermissions: " + string.Join(",", _permissions ?? new string[0]) + " - " + NotAvailable);
			if (_callback != null) _callback(new ErrorResult(NotAvailable));
		}

		public static void LogOut()
		{
			Debug.Log("[FB] LogOut");
		}

		public static void API(string _query, HttpMethod _method, FacebookDelegate<IGraphResult> _callback = null, WWWForm _formData = null)
		{
			Debug.Log("[FB] API " + _method + " " + _query + " - not logged in, nothing posted");
			// No Graph API request is made; the callback gets an error at once.
			if (_callback != null) _callback(new ErrorResult(NotAvailable));
		}
	}
}
