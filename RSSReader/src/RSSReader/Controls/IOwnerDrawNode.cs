/*
 * Interface for nodes that paint themselves, given selection state, and report their bounds.
 */
using System.Drawing;
using System.Windows.Forms;
namespace RSSReader.Controls
{	
	public interface IOwnerDrawNode
	{
		void OnPaint(bool IsSelected, PaintEventArgs e);
		Rectangle NodeBounds{get;}
	}
}
