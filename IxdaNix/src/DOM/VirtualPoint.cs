/*
 * Wraps an IDE virtual point, reusing the inherited TextPoint members and adding the two virtual
 * position values, with its own per-object instance table.
 */
using EnvDTE;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// A Virtual Point is very similar to an EditPoint. It
	/// knows column as well as line and character position.
	/// </summary>
	internal class VirtualPoint : TextPoint
	{
		private static Hashtable instances;
		/// <summary>
		/// Holds the same object as the inherited point, typed as a virtual point so the virtual
		/// properties need no cast.
		/// </summary>
		protected EnvDTE.VirtualPoint vPoint;

		static VirtualPoint()
		{
			instances = new Hashtable();
		}
		internal static VirtualPoint GetInstance(EnvDTE.VirtualPoint VirtualPoint)
		{
			VirtualPoint instance = instances[VirtualPoint] as VirtualPoint;
			if(instance == null){
				instance = new VirtualPoint(VirtualPoint);
				TrackInstance(instance);
			}
			return instance;
		}
		private static void TrackInstance(VirtualPoint instance)
		{
			if(!instances.ContainsKey(instance.point)){
				instances.Add(instance.point, instance);
			}
		}
		private static void RemoveInstance(VirtualPoint instance)
		{
			if(instances.ContainsKey(instance.point)){
				instances.Remove(instance.point);
			}
		}

		private VirtualPoint(EnvDTE.VirtualPoint point)
		{
			InitializeTextPoint(point);
			this.vPoint = point;
		}
		~VirtualPoint()
		{
			// RemoveInstance runs first because Dispose clears point, which is the key for this
			// table.
			RemoveInstance(this);
			Dispose();
		}

		#region public read-only properties
		public int VirtualCharOffset
		{
			get {
				return vPoint.VirtualCharOffset;
			}
		}
		public int VirtualDisplayColumn
		{
			get {
				return vPoint.VirtualDisplayColumn;
			}
		}
		#endregion
	}
}
