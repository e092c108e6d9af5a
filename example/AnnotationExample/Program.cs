/*
 * Builds a window filled by a chart of eleven values, adds an annotation extension with its
 * toolbar shown, then places a text pinned to a data point, a red arrow and a translucent
 * rectangle before running the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoTec.WinForms;
using DravoTec.WinForms.Annotation;

namespace AnnotationExample
{
	/// <summary>
	/// A form with a chart, the annotation extension with its toolbar shown, and a few objects.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();

			Form form = new Form { Text = "Annotation Example", ClientSize = new Size( 720, 460 ) };
			Chart chart = new Chart { Dock = DockStyle.Fill, Values = new double[] { 20, 35, 30, 55, 48, 70, 62, 80, 75, 92, 85 } };
			form.Controls.Add( chart );

			Annotations annotations = new Annotations();
			annotations.ToolBar.Visible = true;
			chart.Extensions.Add( annotations );

			// a text attached to the data point (9, 92)
			AnnotationText text = new AnnotationText( "Peak" ) { Color = Color.LightYellow };
			annotations.List.Add( text );
			// The casts give data coordinates: x 9 is the tenth entry of Values, which is 92.
			text.Attach( (DataUnit) 9.0, (DataUnit) 92.0 );

			AnnotationArrow arrow = new AnnotationArrow { ObjectBounds = new Rectangle( 160, 110, 90, 70 ) };
			arrow.Border.Color = Color.Red;
			arrow.Border.Width = 2;
			annotations.List.Add( arrow );

			// Alpha 80 of 255 lets the chart show through the fill.
			AnnotationRectangle rectangle = new AnnotationRectangle { Color = Color.FromArgb( 80, Color.SteelBlue ), ObjectBounds = new Rectangle( 380, 260, 140, 70 ) };
			annotations.List.Add( rectangle );

			// Blocks until the form closes.
			Application.Run( form );
		}
	}
}
