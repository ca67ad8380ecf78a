/*
 * Wraps an LDrawStep with the list of parts leading to it, and defines equality and hashing on
 * that pair so the same step reached through the same path counts as one. Prev and Next find
 * neighbors by Index in the shared step list held by IStepItemDataService.Instance, so Index must
 * match this object's position there. The static helpers compare paths as lists or as prefixes,
 * and GetStringForAccessPath renders a path as text.
 */
using System.Collections.Generic;
using InstructionMaker;

public class Ins_SerializedLDrawStep {

	public List<LDrawPart> AccessPath{get;set;}
	public LDrawStep LDrawStep{get;set;}
	public bool IsForSubModelPreview { get; set; } //this will be True for all steps of the main model if there is step views for inner submodels. For the submodel steps, it will be true if it's not the first viewing step of the submodel
	public int SubModelPreviewMultiplier { get; set; } //the total number of preview step views that will be made available on this submodel, not counting the replaced steps.

	/// <summary>
	/// Index 0 makes Prev null and the last position makes Next null; any other value reads the
	/// neighbor straight from the shared list.
	/// </summary>
	public int Index { get; set; }

	public Ins_SerializedLDrawStep Prev
	{
		get
		{
			if (Index == 0)
			{
				return null;
			}
			return IStepItemDataService.Instance.SerializedStepList[Index  -1];
		}
	}

	public Ins_SerializedLDrawStep Next
	{
		get
		{
			if (Index >= IStepItemDataService.Instance.SerializedStepList.Count - 1)
			{
				return null;
			}
			return IStepItemDataService.Instance.SerializedStepList[Index + 1];
		}
	}

	public Ins_SerializedLDrawStep (LDrawStep step, List<LDrawPart> accessPath = null, bool isForSubModelPreview = false) {
		this.LDrawStep = step;
		this.AccessPath = accessPath;
		IsForSubModelPreview = isForSubModelPreview;
	}

	public bool IsAccessPathSame (Ins_SerializedLDrawStep other) {
		return IsAccessPathSame(other.AccessPath);
	}

	/// <summary>
	/// The same list object or two nulls match; a single null never does; otherwise the counts must
	/// agree and each pair of parts must be equal under ==.
	/// </summary>
	public bool IsAccessPathSame(List<LDrawPart> accessPath)
	{
		if (this.AccessPath == accessPath)
		{
			return true;
		}

		if (this.AccessPath == null || accessPath == null)
		{
			return false;
		}

		if (this.AccessPath.Count != accessPath.Count)
		{
			return false;
		}
		bool isSame = true;
		for (int i = 0; i < this.AccessPath.Count; i++) {
			if (this.AccessPath[i] != accessPath[i]) {
				isSame = false;
				break;
			}
		}
		return isSame;
	}
	public bool IsAccessPathContain(Ins_SerializedLDrawStep other) {
		return IsAccessPathContain(this.AccessPath, other.AccessPath);
	}
	public bool IsAccessPathContainAndNotEq(Ins_SerializedLDrawStep other) {
		return IsAccessPathContainAndNotEq(this.AccessPath, other.AccessPath);
	}
	/// <summary>
	/// True when accessPath2 is a prefix of accessPath1, equal paths included: [A,B] contains [A]
	/// and [A,B] but not [B]. A null path matches only another null path.
	/// </summary>
	public static bool IsAccessPathContain(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2) {
		if (accessPath1 == null) {
			return accessPath2 == null;
		}

		if (accessPath2 == null) {
			return false;
		}
		if (accessPath1.Count < accessPath2.Count) {
			return false;
		}

		bool isSame = true;
		for (int i = 0; i < accessPath2.Count; i++) {
			if (accessPath1[i] != accessPath2[i]) {
				isSame = false;
				break;
			}
		}
		return isSame;
	}
	/// <summary>
	/// Strict form: accessPath1 must be longer and start with accessPath2, so [A,B] against [A] is
	/// true and [A] against [A] is false. A null accessPath2 counts as contained in any non-null
	/// path.
	/// </summary>
	public static bool IsAccessPathContainAndNotEq(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2) {
		if (accessPath1 == null) {
			return false;
		}

		if (accessPath2 == null) {
			return true;
		}
		if (accessPath1.Count <= accessPath2.Count) {
			return false;
		}

		bool isSame = true;
		for (int i = 0; i < accessPath2.Count; i++) {
			if (accessPath1[i] != accessPath2[i]) {
				isSame = false;
				break;
			}
		}
		return isSame;
	}
	/// <summary>
	/// Each part adds its model name and a dot, so [A, B] gives "A.B." with a trailing dot.
	/// </summary>
	public static string GetStringForAccessPath(List<LDrawPart> accessPath) {
		if (accessPath == null) {
			return "null";
		}
		string s = "";
		foreach (var partInAccessPath in accessPath) {
			s += partInAccessPath.Model.ModelNameWOExt + ".";
		}
		return s;
	}
	/// <summary>
	/// Equality uses only the wrapped step and the access path; Index and the preview fields are
	/// ignored.
	/// </summary>
	public static bool operator == (Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b) {
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(a, b))
		{
			return true;
		}

		// If one is null, but not both, return false.
		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}

		return a.LDrawStep == b.LDrawStep && a.IsAccessPathSame(b);
	}
	public static bool operator != (Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b) {
		return !(a == b);
	}
	public override bool Equals (object obj) {
		if (obj == null) {
			return false;
		}
		
		Ins_SerializedLDrawStep item = obj as Ins_SerializedLDrawStep;
		if ((object)item == null) {
			return false;
		}
		return LDrawStep == item.LDrawStep && this.IsAccessPathSame(item);
	}
	public bool Equals(Ins_SerializedLDrawStep p)
	{
		if ((object)p == null)
		{
			return false;
		}
		return LDrawStep == p.LDrawStep && this.IsAccessPathSame(p);
	}
	/// <summary>
	/// Sums the step's hash and each part's hash, so paths holding the same parts in a different
	/// order hash alike without being equal.
	/// </summary>
	public override int GetHashCode() {
		int hash = LDrawStep.GetHashCode();
		if (this.AccessPath != null) {
			for (int i = 0; i < this.AccessPath.Count; i++) {
				hash += this.AccessPath[i].GetHashCode();
			}
		}
		return hash;
	}
}
