/*
 * Fifteen internal tool icon slots, numbered 0 through 14.
 */
namespace DravoTec.WinForms.Annotation
{
	internal enum ToolIcon
	{
		Slot00,
		Slot01,
		Slot02,
		Slot03,
		Slot04,
		Slot05,
		Slot06,
		Slot07,
		Slot08,
		Slot09,
		Slot10,
		Slot11,
		Slot12,
		Slot13,
		Slot14,
	}
}
