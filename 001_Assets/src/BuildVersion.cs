using System;

/// <summary>
/// The numbers of this build, as the version of the game's assembly carries them.
/// </summary>
public static class BuildVersion
{
	/// <summary>
	/// The change list the build was made from: the revision of the assembly version, 0 without one.
	/// </summary>
	public static readonly int m_ChangeList = Math.Max(Manager.Version.Revision, 0);
}
