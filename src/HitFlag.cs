/*
 * Bit-flag hit results; SizeUp, SizeDown, SizeLeft and SizeRight each include the Size bit 0x40,
 * and Cursor masks the low four bits.
 */
namespace DravoTec.WinForms.Annotation
{
	public enum HitFlag
	{
		NoHit = 0x00,
		Move = 0x10,
		Select = 0x20,
		Size = 0x40,
		SizeUp = 0x140,
		SizeDown = 0x240,
		SizeLeft = 0x440,
		SizeRight = 0x840,
		BottomRight = SizeDown | SizeRight,
		Locked = 0x80,
		ResizeL = Activate | 0x4,
		ResizeP = Activate | 0x3,
		Multi = 0x1000,
		Activate = 0x2000,
		Modify = 0x4000,
		Capture = 0x8000,
		Cursor = 0xf
	}
}
