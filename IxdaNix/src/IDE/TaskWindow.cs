/*
 * Gives shared access to the IDE task list window. The first GetInstance call finds the window by
 * kind, initializes the base wrapper and keeps its TaskList, and later calls reuse that object.
 */
using System;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for TaskWindow.
	/// </summary>
	public class TaskWindow : Window
	{
		private static TaskWindow		instance;
		private EnvDTE.TaskList			taskList;

		private TaskWindow()
		{
			EnvDTE.Window window = Globals.Application.Windows.Item(EnvDTE.Constants.vsWindowKindTaskList);

			InitializeWindow(window);
			taskList = (EnvDTE.TaskList)window.Object;
		}


		public static TaskWindow GetInstance()
		{
			if (instance == null)
			{
				instance = new TaskWindow();
			}

			return instance;
		}

		public void AddTaskItem(string Category, string SubCategory, string Description, TaskPriority Priority, object Icon, bool Checkable, string File, int Line, bool CanUserDelete, bool FlushItem)
		{
			// Arguments pass straight through; Priority is cast to the DTE priority enum.
			taskList.TaskItems.Add(Category, SubCategory, Description, (EnvDTE.vsTaskPriority)Priority, Icon, Checkable, File, Line, CanUserDelete, FlushItem);
		}

	}
}
