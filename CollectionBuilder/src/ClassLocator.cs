/*
 * Gathers the classes and interfaces declared in the active project's code items by walking the
 * project item tree recursively, logging each one to the output window and returning them all in
 * one sorted list. Each FindClasses call builds its own locator, so results never carry over
 * between calls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using IxdaNix;
using IxdaNix.DOM;

namespace CollectionBuilder
{
	/// <summary>
	/// Locates all classes in the current project
	/// </summary>
	class ClassLocator
	{
		private ArrayList classes;

		public ClassLocator()
		{
			classes = new ArrayList();
		}

		public static ArrayList FindClasses()
		{
			Project project = Globals.ActiveProject;
			// With no active project the caller gets an empty list rather than null.
			if(project == null)
				return new ArrayList();

			ClassLocator locator = new ClassLocator();
			foreach(ProjectItem item in project.ProjectItems)
				locator.FindClassesForItem(item);

            ArrayList list = locator.classes;
            list.Sort();

            return list;
		}

		private void FindClassesForItem(ProjectItem item)
		{
			// The subtype test ignores letter case, and non-code items are still descended into
			// below.
			if(item.SubType.ToLower() == "code")
			{
				CodeFile file = item.CodeFile;
				if(file != null)
				{
					foreach(CodeClass codeClass in file.Classes)
                    {
                        Globals.OutputWindow.WriteLine("IxdaNix CollectionBuilder Plugin found class : " +
                            codeClass.FullName);

						classes.Add(codeClass);
                        // DoEvents lets the window process pending messages during a long scan.
                        Application.DoEvents();
					}
					foreach(CodeInterface codeInterface in file.GetChildrenOfType(typeof(CodeInterface)))
                    {
                        Globals.OutputWindow.WriteLine("IxdaNix CollectionBuilder Plugin found interface : " +
                            codeInterface.FullName);

						classes.Add(codeInterface);
                        Application.DoEvents();
                    }
				}
			}

			// Recursion reaches items nested at any depth.
			foreach(ProjectItem child in item.ProjectItems)
				FindClassesForItem(child);
		}
	}
}
