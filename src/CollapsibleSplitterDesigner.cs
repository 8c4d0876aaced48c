/*
 * A Windows Forms control designer that removes IsCollapsed, BorderStyle and Size from the
 * properties shown at design time.
 */
namespace BlogReader
{
	using System.Collections;
	using System.Windows.Forms.Design;

	public class CollapsibleSplitterDesigner : ControlDesigner
	{
		public CollapsibleSplitterDesigner()
		{

		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			properties.Remove("IsCollapsed");
			properties.Remove("BorderStyle");
			properties.Remove("Size");
		}


	}
}
