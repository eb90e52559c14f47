using System;
//====================================================================================
//====================================================================================
using PelteMex.AtlasCore.NetStandard;

namespace ProjectSys
{
	/*********************************************************
	* CleanProjectCallback delegate
	*********************************************************/
	/// <summary>
	/// Reports status and progress while a project is cleaned.
	/// </summary>
	public delegate void CleanProjectCallback(string status, int percentage);
	/*********************************************************
	* MpsObjectType enum
	*********************************************************/
	public enum MpsObjectType
	{
		/// <summary>
		/// The 1000 range keeps project objects apart from the 2000 (symbol) and 3000 (image cache)
		/// ranges.
		/// </summary>
		Unknown	        = 1000,
		RootProject		= 1010,
		Project			= 1011,
		SysFolder		= 1020,
		UserFolder		= 1021,
		MediaCacheMngr	= 1022,
		MediaCacheFolder= 1023,
		Page			= 1030,
		Table			= 1031,
		Macro			= 1032,
		VariableStore	= 1033,
		MediaCacheEntry	= 1034,
		Gadget			= 1035,
	};
	/*********************************************************
	* MpsVar flags
	*********************************************************/
	/// <summary>
	/// Bit flags for mps variables (value slots).
	/// </summary>
	[Flags]
	public enum MpsVarFlags
	{
		None            = 0x0000,

		// low nibble also valid for mps objects
		// if none are set, value will be discarded from disk
		SaveToProject   = 0x0001,
		/// <summary>
		/// Bits in SaveMask decide persistence. A value with none of them set is not saved to disk.
		/// </summary>
		SaveToUser      = 0x0002,
		SaveMask        = 0x000f,

		// high nibble for config vars only
		// if none are set, value will be discarded from disk, but still written to files
		Setup           = 0x0010,
		/// <summary>
		/// The masks split the flags by nibble: bits 0-3 save, 4-7 setup, 8-11 runtime. ConfigMask
		/// covers the low byte.
		/// </summary>
		SetupMask       = 0x00f0,
		ConfigMask      = 0x00ff,

		ReadOnly        = 0x0100,
		RuntimeMask     = 0x0f00,

		/// <summary>
		/// This bit lies outside every mask, so tests against ConfigMask or RuntimeMask ignore it.
		/// </summary>
		AllowAddRemove  = 0x1000,

		// Names the variable editor uses for the same flags
		ShowInSetup     = Setup,
		UserGroupVar    = AllowAddRemove
	};
	/*********************************************************
	* ProjectFileType enum
	*********************************************************/
	/// <summary>
	/// Determines type of file from a project or dir name, or path to one.
	/// </summary>
	public enum ProjectFileType
	{
		/// <summary>
		/// Project is 0, so a default file type is a project.
		/// </summary>
		Project,      // "LWP"
		ProjectTemplate,
		Gadget,
		Library = ProjectTemplate,
	}
	/*****************************************************************************
	 * Actions for when the project is opened
	 *****************************************************************************/
	/// <summary>
	/// Actions that can be associated with a project.
	/// </summary>
	public enum ProjectOpenAction
	{
		/// <summary>
		/// Nothing (0) is only valid with an action file. OpenSetup is the default after loading.
		/// </summary>
		Nothing,        // this is only valid if ActionFile is specified - it runs without opening a project
		OpenSetup,      // In P6 this was Show Setup: this is the default after loading a project (gadgets and projects)
		OpenFirstPage,  // DEPRECATED: page last accessed (new as of 4.0 and used if not otherwise tied to an action)
		OpenPage,       // DEPRECATED: specified page
	}
	/*********************************************************
	* ProjectOpenActionWhen enum
	*********************************************************/
	public enum ProjectOpenActionWhen
	{
		/// <summary>
		/// Never is 0, so a default setting never runs the open action.
		/// </summary>
		Never = 0,
		OpenProject,
		CreateFrom,
	};
	/*********************************************************
	* SysFolderType enum
	*********************************************************/
	// is there a macro method to do this? I don't think so, so implement it in the file
	// extension parser - no there's not a macro method because it's not stored with the other datatype enum info
	public enum SysFolderType
	{
		/// <summary>
		/// The values start at 1, so 0 is not a valid folder type and can flag an unset value.
		/// </summary>
		Pages		= 1,
		Macros		= 2,
		Tables		= 3,
		Image		= 4,
		Audio		= 5,
		Video		= 6,
		Text		= 7,
	}
}
