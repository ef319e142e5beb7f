/*
 * Shared limits for a control: a sweep angle and a minimum height and width.
 */
using System.Windows.Forms;

namespace CallaVio.Controls
{
	public class GroupBoxConstants
	{
		public const int SweepAngle = 90;
		public const int MinControlHeight = 32;
		public const int MinControlWidth = 96;
	}
}
