/*
 * Keeps three Sketchfab settings (user id, keep-logged-in flag and draft flag) in memory. They are
 * loaded through the KeyValuePreferences base under the "Sketchfab" group when the object is
 * constructed. Each setter writes through to storage only when the value actually changes, and
 * flush writes all three again. The enum member names serve as the storage keys, so renaming a
 * member orphans its stored value.
 */
using UnityEngine;


public class SketchfabPref : KeyValuePreferences
{
    public enum SketchfabPrefType
    {
        UserId,
        IsKeepLoggedIn,
        IsDraft,
    }

	public delegate void VoidDelegate();

	public VoidDelegate onKeepLoggedInChanged;

	string m_userId;

    bool m_isKeepLoggedIn;

	bool m_isDraft;

	public SketchfabPref () : base("Sketchfab")
	{
        // When nothing is stored yet, the defaults are an empty user id and false for both flags.
        m_userId = GetPlayerPrefString(SketchfabPrefType.UserId.ToString(), "");
        m_isKeepLoggedIn = GetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), false);
		m_isDraft = GetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), false);
    }

    public void flush()
    {
        SetPlayerPrefString(SketchfabPrefType.UserId.ToString(), m_userId);
        SetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), m_isKeepLoggedIn);
		SetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), m_isDraft);
	}

    public string UserId
    {
        get { return m_userId; }
        set
        {
            // An unchanged value returns early, which skips a redundant storage write.
            if (m_userId == value)
                return;
            m_userId = value;
            SetPlayerPrefString(SketchfabPrefType.UserId.ToString(), value);
        }
    }

    public bool IsKeepLoggedIn
    {
        get { return m_isKeepLoggedIn; }
        set
        {
            if (m_isKeepLoggedIn == value)
                return;
            m_isKeepLoggedIn = value;
            SetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), m_isKeepLoggedIn);
        }
    }

    public bool IsDraft
    {
        get { return m_isDraft; }
        set
        {
            if (m_isDraft == value)
                return;
            m_isDraft = value;
            SetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), m_isDraft);
        }
    }
}
