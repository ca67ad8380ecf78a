/*
 * Identifies one build step as an LDraw step reached through a chain of part placements, so a step
 * reached through two different placements yields two distinct entries. Equality and hashing
 * combine the step with that access path, and the static helpers compare paths by prefix. Prev and
 * Next read neighbours from the manager's SerializedStepList, so Index must match the entry's
 * position there.
 */
using System.Collections.Generic;

public class Ins_SerializedLDrawStep
{
	public List<LDrawPart> AccessPath { get; set; }
	public LDrawStep LDrawStep { get; set; }
	public bool IsForSubModelPreview	{ get; set;	}
	public int SubModelPreviewMultiplier { get; set; }
	public int Index { get; set; }
	public Ins_SerializedLDrawStep Prev
	{
		get
		{
			if(Index == 0)
			{
				return null;
			}
			return Ins_StepItemDataManager.Instance.SerializedStepList[Index - 1];
		}
	}
	public Ins_SerializedLDrawStep Next
	{
		get
		{
			if (Index >= Ins_StepItemDataManager.Instance.SerializedStepList.Count - 1)
			{
				return null;
			}
			return Ins_StepItemDataManager.Instance.SerializedStepList[Index + 1];
		}
	}

	public Ins_SerializedLDrawStep(LDrawStep step, List<LDrawPart> accessPath = null, bool isForSubModelPreview = false)
	{
		LDrawStep = step;
		AccessPath = accessPath;
		IsForSubModelPreview = isForSubModelPreview;
	}

	public bool IsAccessPathSame(Ins_SerializedLDrawStep other)
	{
		return IsAccessPathSame(other.AccessPath);
	}

	/// <summary>
	/// Null paths equal only each other; otherwise the lengths must match and each element must
	/// compare equal with ==.
	/// </summary>
	public bool IsAccessPathSame(List<LDrawPart> accessPath)
	{
		if (AccessPath == accessPath)
		{
			return true;
		}

		if (AccessPath == null || accessPath == null)
		{
			return false;
		}

		if (AccessPath.Count != accessPath.Count)
		{
			return false;
		}

		bool retValue = true;
		for(int i =0; i < AccessPath.Count; i++)
		{
			if(AccessPath[i] != accessPath[i])
			{
				retValue = false;
				break;
			}
		}

		return retValue;
	}

	public bool IsAccessPathContain(Ins_SerializedLDrawStep other)
	{
		return IsAccessPathContain(AccessPath, other.AccessPath);

	}

	public bool IsAccessPathContainAndNotEq(Ins_SerializedLDrawStep other)
	{
		return IsAccessPathContainAndNotEq(AccessPath, other.AccessPath);

	}

	/// <summary>
	/// True when accessPath2 is a prefix of accessPath1, e.g. [A,B,C] contains [A,B] and [A,B]
	/// contains itself. Two null paths count as containing, but a null path and a non-null one
	/// never do.
	/// </summary>
	public static bool IsAccessPathContain(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2)
	{
		if (accessPath1 == null)
		{
			return accessPath2 == null;
		}

		if (accessPath2 == null)
		{
			return false;
		}

		if (accessPath1.Count < accessPath2.Count)
		{
			return false;
		}

		bool retValue = true;
		for (int i = 0; i < accessPath2.Count; i++)
		{
			if (accessPath1[i] != accessPath2[i])
			{
				retValue = false;
				break;
			}
		}

		return retValue;
	}

	/// <summary>
	/// Strict-prefix variant: equal paths give false, and unlike IsAccessPathContain a null
	/// accessPath2 counts as contained in every non-null path, so [A] against null gives true.
	/// </summary>
	public static bool IsAccessPathContainAndNotEq(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2)
	{
		if (accessPath1 == null)
		{
			return false;
		}

		if (accessPath2 == null)
		{
			return true;
		}

		if (accessPath1.Count <= accessPath2.Count)
		{
			return false;
		}

		bool retValue = true;
		for (int i = 0; i < accessPath2.Count; i++)
		{
			if (accessPath1[i] != accessPath2[i])
			{
				retValue = false;
				break;
			}
		}

		return retValue;
	}

	/// <summary>
	/// Appends each part's model name followed by a dot, so two parts give output like "car.wheel."
	/// with a trailing dot, and an empty list gives an empty string.
	/// </summary>
	public static string GetStringForAccessPath(List<LDrawPart> accessPath)
	{
		if (accessPath == null)
		{
			return "null";
		}

		string retValue = "";
		foreach (var part in accessPath)
		{
			retValue += part.Model.ModelNameWOExt + ".";
		}
		return retValue;
	}

	public static bool operator ==(Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}

		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}

		return (a.LDrawStep == b.LDrawStep) && (a.IsAccessPathSame(b));
	}

	public static bool operator !=(Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		Ins_SerializedLDrawStep p = obj as Ins_SerializedLDrawStep;
		if ((object)p == null)
		{
			return false;
		}

		return (LDrawStep == p.LDrawStep) && (IsAccessPathSame(p));
	}

	public bool Equals(Ins_SerializedLDrawStep p)
	{
		if ((object)p == null)
		{
			return false;
		}

		return (LDrawStep == p.LDrawStep) && (IsAccessPathSame(p));
	}

	/// <summary>
	/// The sum ignores path order, which still gives equal entries equal hashes because equality
	/// needs the same parts in the same order.
	/// </summary>
	public override int GetHashCode()
	{
		int retValue = LDrawStep.GetHashCode();

		if(AccessPath != null)
		{
			for (int i = 0; i < AccessPath.Count; i++)
			{
				retValue += AccessPath[i].GetHashCode();
			}
		}

		return retValue;
	}
}
