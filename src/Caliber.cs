/*
 * Maps caliber names from data to the Diameter enum and back, falling back to cal223rem with a
 * warning for any name or value it has no case for. A Caliber instance holds a single Diameter,
 * set from a name through the constructor or SetFromString.
 */
using UnityEngine;


//class for calibers
public class Caliber
{
	
	/// <summary>
	/// Values are used as indexes into BundleInformation.calibers (sized by calCount), so order matters and
	/// calCount must stay last.
	/// </summary>
	public enum Diameter
	{
		allcal,
		cal22lr,
		cal223rem,
		cal65grendel,
		cal68spc,
		cal300blk,
		cal9mm,
		cal308Win,
		cal65cm,
		/// <summary>
		/// calr700, cal1911, calAK and calm870 have no case in either string mapping, so converting
		/// them to a string gives cal223rem.
		/// </summary>
		calr700,
        cal545x39, //logic already supports unavailable calibers
        cal762x39, //logic already supports unavailable calibers
        cal1911,
        calAK,
        calm870,
		cal308GII,
		calCount,
	};

	// Index aliases of Diameter, used as (int)Caliber.CALxx into the calibers arrays.
	public const Diameter CAL22 = Diameter.cal22lr;
	public const Diameter CAL223 = Diameter.cal223rem;
	public const Diameter CAL65G = Diameter.cal65grendel;
	public const Diameter CAL68 = Diameter.cal68spc;
	public const Diameter CAL300BO = Diameter.cal300blk;
	public const Diameter CAL9MM = Diameter.cal9mm;
	public const Diameter CAL308 = Diameter.cal308Win;
	public const Diameter CAL65C = Diameter.cal65cm;
	public const Diameter CAL545 = Diameter.cal545x39;
	public const Diameter CAL762 = Diameter.cal762x39;
	public const Diameter CAL308_GII = Diameter.cal308GII;
	
	/// <summary>
	/// Defaults to cal223rem, the same value both string mappings fall back to.
	/// </summary>
	public Diameter calSize = Diameter.cal223rem;
	public Caliber(string _calName)
	{
		SetFromString(_calName);
	}
	public void SetFromString(string _calName)
	{
		calSize = GetDiameterFromString(_calName);
	}
	public string getString()
	{
		return GetStringFromDiameter(calSize);
	}
	#region Static Functions

	
	/// <summary>
	/// Accepts the short alias 223 as well as cal223rem; every other accepted name matches its enum
	/// member name. Example: 223 gives cal223rem, which GetStringFromDiameter turns back into
	/// cal223rem rather than 223.
	/// </summary>
	public static Diameter GetDiameterFromString(string _calName)
	{
		switch(_calName)
		{
		case "cal223rem":
		case "223":
			return Diameter.cal223rem;
		case "cal22lr":
			return Diameter.cal22lr;
		case "cal300blk":
			return Diameter.cal300blk;
		case "cal65grendel":
			return Diameter.cal65grendel;
		case "cal68spc":
			return Diameter.cal68spc;
		case "cal9mm":
			return Diameter.cal9mm;
		case "cal308Win":
			return Diameter.cal308Win;
		case "cal65cm":
			return Diameter.cal65cm;
		case "cal308GII":
			return Diameter.cal308GII;
		case "cal545x39":
			return Diameter.cal545x39;
		case "cal762x39":
			return Diameter.cal762x39;
		default:
			Debug.LogWarning("Unsupported caliber named: " + _calName);
			return Diameter.cal223rem;

		}

	}

	/// <summary>
	/// Values without a case, including allcal and calCount, log a warning and return cal223rem.
	/// </summary>
	public static string GetStringFromDiameter(Diameter _diameter)
	{
		switch(_diameter)
		{
		case Diameter.cal223rem:
			return "cal223rem";
		case Diameter.cal22lr:
			return "cal22lr";
		case Diameter.cal300blk:
			return "cal300blk";
		case Diameter.cal65grendel:
			return "cal65grendel";
		case Diameter.cal68spc:
			return "cal68spc";
		case Diameter.cal9mm:
			return "cal9mm";
		case Diameter.cal308Win:
			return "cal308Win";
		case Diameter.cal65cm:
			return "cal65cm";
		case Diameter.cal308GII:
			return "cal308GII";
		case Diameter.cal545x39:
			return "cal545x39";
		case Diameter.cal762x39:
			return "cal762x39";
		default:
			Debug.LogWarning("Unsupported Diameter: " + _diameter);
			return "cal223rem";
		}
	}
	#endregion

}
