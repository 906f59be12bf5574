using UnityEngine;

/// <summary>
/// Each CommandData instance contains data for a single command.
/// This includes the command type, the unit it is being given to,
/// and any targets and other data specific to the command type.
/// </summary>
public struct CommandData
{
	public uint m_UID;					// unit that has the command
	public CommandID m_Command;			// command type
	public uint m_TargetUID;			// target unit
	public uint m_TargetSUID;			// target unit
	public Vector3 m_Pos;				// command pos
	public int m_Index;					// command index
	public float m_Extra;				// additional command parameter

	public CommandFlags m_Flags;        // flags

	public Transform m_GotoIcon;

	/// <summary>
	/// In a struct constructor every field must be assigned before it returns, so each overload
	/// sets all eight fields, including ones it does not take as parameters.
	/// </summary>
	public CommandData( uint _UID, CommandID _command, uint _targetUID, Vector3 _pos, int _index, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = _targetUID;
		// No overload takes a second target, so m_TargetSUID always starts at 0.
		m_TargetSUID = 0;
		m_Pos = _pos;
		m_Index = _index;
		m_Flags = _flags;
		m_Extra = 0;
		m_GotoIcon = null;
	}

	public CommandData( uint _UID, CommandID _command, Vector3 _pos, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = 0;
		m_TargetSUID = 0;
		m_Pos = _pos;
		// -1 marks "no index" for position-only orders; overloads taking an int index store it as
		// given.
		m_Index = -1;
		m_Flags = _flags;
		m_Extra = 0;
		m_GotoIcon = null;
	}

	public CommandData( uint _UID, CommandID _command, Vector3 _pos, float _extra, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = 0;
		m_TargetSUID = 0;
		m_Pos = _pos;
		// This overload and the one taking int _n differ only in the fourth argument's type, so a
		// literal like 2 picks the int overload and sets m_Index, while 2f sets m_Extra.
		m_Extra = _extra;
		m_Index = -1;
		m_Flags = _flags;
		m_GotoIcon = null;
	}

	public CommandData( uint _UID, CommandID _command, uint _targetUID = 0, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = _targetUID;
		m_TargetSUID = 0;
		m_Pos = Vector3.zero;
		m_Index = -1;
		m_Flags = _flags;
		m_Extra = 0;
		m_GotoIcon = null;
	}

	public CommandData( uint _UID, CommandID _command, uint _targetUID, int _n, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = _targetUID;
		m_TargetSUID = 0;
		m_Pos = Vector3.zero;
		m_Index = _n;
		m_Flags = _flags;
		m_Extra = 0;
		m_GotoIcon = null;
	}

	public CommandData( uint _UID, CommandID _command, Vector3 _pos, int _n, CommandFlags _flags = 0 )
	{
		m_UID = _UID;
		m_Command = _command;
		m_TargetUID = 0;
		m_TargetSUID = 0;
		m_Pos = _pos;
		m_Index = _n;
		m_Flags = _flags;
		m_Extra = 0;
		m_GotoIcon = null;
	}
}
