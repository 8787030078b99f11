using System;
using EnvDTE;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// This class is a strongly typed wrapper of CodeElements
	/// </summary>
	public class CodeElements : ICollection
	{
		//An array list of CodeElements (actualCodeElement type).
		private ArrayList items;
		//The parent CodeFile
		private CodeFile parent;


		//It's not possible to instantiate an empty CodeElements collection -- always specify the parent.
		private CodeElements() {}

		internal CodeElements(CodeFile parent)
		{
			items = new ArrayList();
			this.parent = parent;
		}

		/// <summary>
		/// Every raw element is wrapped by its most specific type, then the list is sorted by
		/// CodeElement.CompareTo. The result lists namespaces first, then enums, structs and so on,
		/// with attributes and parameters last.
		/// </summary>
		internal CodeElements(EnvDTE.CodeElements elements, CodeFile parent)
		{
			items = new ArrayList();
			this.parent = parent;
			foreach(EnvDTE.CodeElement element in elements) {
				Add(element);
			}
			items.Sort();
		}

		internal bool IsDisposed
		{
			get {
				return (items == null);
			}
		}
		
		internal void Dispose()
		{
			if(!IsDisposed){
				parent = null;
				items = null;
			}
		}
		~CodeElements()
		{
			Dispose();
		}

		#region Implement ICollection Public Readonly properties
		public int Count
		{ 
			get { 
				return items.Count; 
			} 
		}

		public bool IsSynchronized
		{ 
			get { 
				return false; 
			} 
		}

		public object SyncRoot
		{ 
			get { 
				return items.SyncRoot; 
			} 
		}
		#endregion
 
		#region Implement ICollection public method CopyTo
		public void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}
		#endregion

		#region Route to the ArrayList,s public methods GetEnumerator
		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion

		#region public read-only properties
		public bool IsReadOnly
		{ 
			get {
				return items.IsReadOnly; 
			} 
		}
		#endregion

		/// <summary>
		/// Lets the client access members of the collection by specifying an index.
		/// </summary>
		public CodeElement this[int index]  
		{
			get { 
				return (CodeElement)items[index]; 
			}
		}

		/// <summary>
		/// A private utility to find things in the collection.
		/// C# doesn't seem to support exposing the un-selected overloads of the indexer with different parameters
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private CodeElement FindItem(string name)
		{
			foreach(CodeElement item in items) {
				if(item.Name == name) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Lets the client access members of the collection by specifying a string identifier
		/// </summary>
		public CodeElement this[string name]  
		{
			// Throws IndexOutOfRangeException when no element has that name. Use Contains(string)
			// to test first.
			get { 
				CodeElement item = FindItem(name);
				if(item != null) {
					return item;
				} else {
					throw new IndexOutOfRangeException();
				}
			}
		}

		#region Clear routine
		// Removes all items from the collection. 
		internal void Clear()
		{
			if(items != null){
				while(items.Count > 0) {
					RemoveAt(0);
				}
			}
		}
		#endregion        
 
		#region Add an object of designated type to the collection
		/// <summary>
		/// A wrapper that already has a file keeps it. Only wrappers without one are assigned this
		/// collection's parent.
		/// </summary>
		internal void Add(CodeElement item) {
			if(item.parentCodeFile == null) {
				item.parentCodeFile = parent;
			}
			items.Add(item);
		}
		/// <summary>
		/// The checks are not exclusive, and a later match overwrites an earlier one. Elements
		/// matching no specific type get the plain CodeElement wrapper.
		/// </summary>
		private void Add(EnvDTE.CodeElement item)
		{	//convert the actual codeElement to the proper wrapper type
			CodeElement newItem = null;
			if(item is EnvDTE.CodeAttribute) {
				newItem = CodeAttribute.GetInstance((EnvDTE.CodeAttribute)item);
			}
			if(item is EnvDTE.CodeClass) {
				newItem = CodeClass.GetInstance((EnvDTE.CodeClass)item);
			}
			if(item is EnvDTE.CodeDelegate) {
				newItem = CodeDelegate.GetInstance((EnvDTE.CodeDelegate)item);
			}
			if(item is EnvDTE.CodeEnum) {
				newItem = CodeEnum.GetInstance((EnvDTE.CodeEnum)item);
			}
			if(item is EnvDTE.CodeFunction) {
				newItem = CodeFunction.GetInstance((EnvDTE.CodeFunction)item);
			}
			if(item is EnvDTE.CodeInterface) {
				newItem = CodeInterface.GetInstance((EnvDTE.CodeInterface)item);
			}
			if(item is EnvDTE.CodeNamespace) {
				newItem = CodeNamespace.GetInstance((EnvDTE.CodeNamespace)item);
			}
			if(item is EnvDTE.CodeParameter) {
				newItem = CodeParameter.GetInstance((EnvDTE.CodeParameter)item);
			}
			if(item is EnvDTE.CodeProperty) {
				newItem = CodeProperty.GetInstance((EnvDTE.CodeProperty)item);
			}
			if(item is EnvDTE.CodeStruct) {
				newItem = CodeStruct.GetInstance((EnvDTE.CodeStruct)item);
			}
			if(item is EnvDTE.CodeVariable) {
				newItem = CodeVariable.GetInstance((EnvDTE.CodeVariable)item);
			}

			if(newItem == null) {
				newItem = CodeElement.GetInstance(item);
			}

			Add(newItem);
		}
		#endregion
		/// <summary>
		/// Appends without sorting, so the appended items keep the source order after any existing
		/// ones.
		/// </summary>
		internal void AppendFrom(CodeElements list) {
			list.CopyTo(this);
		}
	
		#region Remove - remove specific element
		/// <summary>
		/// Only the first element with that name is removed. Duplicates stay in the list.
		/// </summary>
		public void Remove(string name)
		{
			for(int i=0; i<items.Count; i++) {
				if(this[i].Name == name) {
					RemoveAt(i);
					return;
				}
			}
		}

		public void Remove(CodeElement item)
		{
			items.Remove(item);
		}

		#endregion 

		#region RemoveAt at indexed location
		/// <summary>
		/// A failure is reported through Globals.PublishError instead of being thrown.
		/// </summary>
		internal void RemoveAt(int index)
		{
			try {
				items.RemoveAt(index);
			} catch(Exception e) {
				Globals.PublishError(e);
			}
		}
		#endregion

		#region public Contains - does the collection contain this value
		// Determines whether the collection contains a specific value
		public bool Contains(CodeElement item)
		{
			return items.Contains(item);
		}
		public bool Contains(string name)
		{
			return (FindItem(name) != null);
		}
		#endregion

		#region Copy
		internal void CopyTo(CodeElements list)
		{
			foreach(CodeElement item in items) {
				list.Add(item);
			}
		}
		#endregion

		#region Property CodeFile
		public CodeFile CodeFile
		{
			get {
				return parent;
			}
		}
		#endregion

	}
}
