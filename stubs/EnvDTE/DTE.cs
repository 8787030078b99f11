// Stand-in for Visual Studio's automation model (EnvDTE): the DTE root object, the add-in object,
// the event hub and the few shared enums and constants. Written from the IxdaNix callers; members
// are only those the project uses. Implementations live in Host/.
using System;
using System.Collections;

namespace EnvDTE
{
	public interface _DTE
	{
		Document ActiveDocument { get; }
		object ActiveSolutionProjects { get; }
		Microsoft.Office.Core.CommandBars CommandBars { get; }
		Debugger Debugger { get; }
		Events Events { get; }
		ItemOperations ItemOperations { get; }
		Solution Solution { get; }
		StatusBar StatusBar { get; }
		Windows Windows { get; }
		void ExecuteCommand(string CommandName, string CommandArgs = "");
	}

	public interface DTE : _DTE
	{
	}

	/// <summary>
	/// This stub's AddIn has no members, unlike EnvDTE's AddIn, which exposes Name, ProgID,
	/// Connected and Object, so code typed against this interface can read none of them.
	/// </summary>
	public interface AddIn
	{
	}

	public interface Events
	{
		DebuggerEvents DebuggerEvents { get; }
		SolutionEvents SolutionEvents { get; }
		DocumentEvents get_DocumentEvents(Document WindowFilter = null);
		TextEditorEvents get_TextEditorEvents(TextDocument TextDocumentFilter = null);
		WindowEvents get_WindowEvents(Window WindowFilter = null);
		object GetObject(string Name);
	}

	public interface ItemOperations
	{
		Window Navigate(string URL, vsNavigateOptions Options = vsNavigateOptions.vsNavigateOptionsDefault);
	}

	public interface StatusBar
	{
		string Text { get; set; }
		void Progress(bool InProgress, string Label = "", int AmountCompleted = 0, int Total = 0);
	}

	public interface IDTCommandTarget
	{
		void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled);
		void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText);
	}

	public enum vsCommandExecOption
	{
		vsCommandExecOptionDoDefault = 0,
		vsCommandExecOptionPromptUser = 1,
		vsCommandExecOptionDoPromptUser = 2,
		vsCommandExecOptionShowHelp = 3
	}

	public enum vsCommandStatusTextWanted
	{
		vsCommandStatusTextWantedNone = 0,
		vsCommandStatusTextWantedName = 1,
		vsCommandStatusTextWantedStatus = 2
	}

	[Flags]
	public enum vsCommandStatus
	{
		vsCommandStatusUnsupported = 0,
		vsCommandStatusSupported = 1,
		vsCommandStatusEnabled = 2,
		vsCommandStatusLatched = 4,
		vsCommandStatusNinched = 8,
		vsCommandStatusInvisible = 16
	}

	public enum vsNavigateOptions
	{
		vsNavigateOptionsDefault = 0,
		vsNavigateOptionsNewWindow = 1
	}

	/// <summary>The window kinds the project looks windows up by.</summary>
	public sealed class Constants
	{
		private Constants()
		{
		}

		public const string vsWindowKindOutput = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}";
		public const string vsWindowKindCommandWindow = "{28836128-FC2C-11D2-A433-00C04F72D18A}";
		public const string vsWindowKindTaskList = "{4A9B7E51-AA16-11D0-A8C5-00A0C921A4D2}";
	}
}
