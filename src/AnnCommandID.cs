using System;

namespace DravoTec.WinForms.Annotation
{
	public enum AnnCommandID
	{
		// DON'T CHANGE THESE VALUES
		FirstCommand = 25856,		// 0x6500 - first command ID
		Reserved = 26111,			// 0x65FF - last reserved ID
		LastCommand = 26112,		// 0x6600 - last command ID
		// END OF DON'T CHANGE

		// tools
		Selector = FirstCommand,
		/// <summary>
		/// Entries after Selector count up by one from 0x6500, so LoadPicture is 0x651F; inserting
		/// or reordering entries renumbers every later command.
		/// </summary>
		NewRectangle,
		NewCircle,
		NewArrow,
		NewArc,
		NewPicture,
		NewText,
		NewBalloon,
		NewPolygon,
		FillColor,
		BorderColor,
		Cut,
		Copy,
		Paste,
		BringToFront,
		SendToBack,
		Group,
		Ungroup,
		FlipVertical,
		FlipHorizontal,
		RotateRight,
		RotateLeft,
		Attach,
		Detach,
		AttachCenter,
		AttachElastic,
		Lock,
		Delete,
		Object,
		BorderStyle,
		ChangeFont,
		LoadPicture,
	}

}
