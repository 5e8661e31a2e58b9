using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
	/// RAPID datatypes used in RAPID programming language
	/// </summary>
	public enum RapidDataType
	{
		/// <summary>
		/// No value
		/// </summary>
		None,			//  0 no value
		/// <summary>
		/// AIO triggering event
		/// </summary>
		AIOTrigg,		//  1 AIO triggering event
		/// <summary>
		/// Boolean
		/// </summary>
		Bool,			//  2 Boolean
		/// <summary>
		/// Byte
		/// </summary>
		Byte,			//  3 Byte
		/// <summary>
		/// Code block
		/// </summary>
		Block,			//  4 Block of code
		/// <summary>
		/// ConfData
		/// </summary>
		ConfData,		//  5 Configuration data for robot
		/// <summary>
		/// DeviceNet device
		/// </summary>
		DioNum,			//  6 Reference to external I/O device
		/// <summary>
		/// Error number
		/// </summary>
		ErrNum,			//  7 Error number
		/// <summary>
		/// ExtJoint
		/// </summary>
		ExtJoint,		//  8 Specifies the values of the external axes
		/// <summary>
		/// IntNum
		/// </summary>
		IntNum,			//  9 Interrupt number
		/// <summary>
		/// I/O Device
		/// </summary>
		IODev,			// 10 I/O Device
		/// <summary>
		/// Joint target
		/// </summary>
		JointTarget,	// 11 Joint position of the robot and external axes
		/// <summary>
		/// Load data
		/// </summary>
		LoadData,		// 12 Load data
		/// <summary>
		/// Load session 
		/// </summary>
		LoadSession,	// 13	Load session
		/// <summary>
		/// Synch orders
		/// </summary>
		MecUnit,		// 14	Synch orders within more than one task
		/// <summary>
		/// Motion setting
		/// </summary>
		MotSetData,		// 15	Motion setting
		/// <summary>
		/// Numeric reg value
		/// </summary>
		Num,			// 16	Numeric register value
		/// <summary>
		/// Joint target old type
		/// </summary>
		O_JointTarget,	// 17	Joint target old type
		/// <summary>
		/// Orientation of tool
		/// </summary>
		Orient,			// 18	Orientation of a tool
		/// <summary>
		/// Robot target old type
		/// </summary>
		O_RobTarget,	// 19	Robot target old type
		/// <summary>
		/// Position
		/// </summary>
		Pos,			// 20	Position
		/// <summary>
		/// Pose
		/// </summary>
		Pose,			// 21	Pose defined by two coordinate systems
		/// <summary>
		/// Program displacement
		/// </summary>
		ProgDisp,		// 22	Program displacement
		/// <summary>
		/// Robot joint position
		/// </summary>
		RobJoint,		// 23	Robot joint position
		/// <summary>
		/// Robot position
		/// </summary>
		RobTarget,		// 24	Robot position
		/// <summary>
		/// Weight and position of load
		/// </summary>
		ShapeData,		// 25	Weight and position of load
		/// <summary>
		/// Signal
		/// </summary>
		Signalxx,		// 26	Any input or output signals
		/// <summary>
		/// Velocity data
		/// </summary>
		SpeedData,		// 27	Velocity data of robot and external axes
		/// <summary>
		/// Path stop point
		/// </summary>
		StopPointData,	// 28	Data path stop point
		/// <summary>
		/// String value
		/// </summary>
		String,			// 29	String
		/// <summary>
		/// Multpule reg
		/// </summary>
		SymNum,			// 30	Multiple register
		/// <summary>
		/// System
		/// </summary>
		System,			// 31	System
		/// <summary>
		/// TaskId
		/// </summary>
		TaskID,			// 32	Task Id
		/// <summary>
		/// Test signal
		/// </summary>
		TestSignal,		// 33	Test signal
		/// <summary>
		/// Method for controlling TCP
		/// </summary>
		ToolData,		// 34	Method for controlling TCP
		/// <summary>
		/// Num type
		/// </summary>
		TPNum,			// 35	Num type
		/// <summary>
		/// Activating AIO event
		/// </summary>
		TriggData,		// 36	Activating AIO event
		/// <summary>
		/// Test signal type
		/// </summary>
		TuneType,		// 37	Test signal type
		/// <summary>
		/// Coordinate system
		/// </summary>
		WobjData,		// 38	Coordinate system for work objects
		/// <summary>
		/// WzStationary
		/// </summary>
		WzStationary,	// 39	Stationary world volume
		/// <summary>
		/// WzTemporary
		/// </summary>
		WzTemporary,	// 40	temporary world volume
		/// <summary>
		/// Stop point zone for a positioning instruction
		/// </summary>
		ZoneData,		// 41	Stop point zone for a positioning instruction
		/// <summary>
		/// User defined data
		/// </summary>
		UserDefined,	// 42	User defined data
		/// <summary>
		/// 43	Another data type
		/// </summary>
		Collection,		// 43	
		/// <summary>
		/// Variant type
		/// </summary>
		Variant,		// 44	
		/// <summary>
		/// Double [int,int] vector of 2 (non)-interrs 
		/// </summary>
		DNum,			// 45
		/// <summary>
		/// NoOfTypes
		/// </summary>
		NoOfTypes		// 46	
	};
}
