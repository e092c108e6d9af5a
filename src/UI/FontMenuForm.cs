/*
 * Drop-down menus that edit either the selected annotation's font and text colour or its border
 * dash style and width. Each form finds the chart's Annotations extension on load. It then
 * detaches its change handlers, copies values from the first selected annotation into its controls
 * and reattaches the handlers, so filling the controls never writes back. A change handler writes
 * both control values to the selection, refreshes it, and reloads the controls under the same
 * detach and reattach guard. LoadContainer must run before LoadState, because LoadState uses the
 * controls it creates.
 */
using System;
using System.Collections.Generic;
using SoftwareFX.WinForms.Internal.UI;
using System.Windows.Forms;
using DravoTec.WinForms.Internal.UI;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DravoTec.WinForms.Annotation.UI
{
	internal class FontContainer : DravoTec.WinForms.Internal.UI.MenuContainer<FontMenuForm>
	{
	}

	internal class FontMenuForm : DropDownMenuForm
	{
		private Annotations m_annotations;
		private FontPicker m_fontPicker;

		public override void LoadState(object state)
		{
			base.LoadState(state);

			if (this.m_annotations == null)
			{
				foreach (object obj in this.Chart.Extensions)
				{
					this.m_annotations = obj as Annotations;
					if (this.m_annotations != null)
						break;// exit out of this loop
				}
			}

			// Removing before adding keeps one subscription per event; removing a handler that is
			// not attached does nothing, and a new delegate with the same target and method
			// matches the attached one.
			this.removeEvents();

			this.setValues();

			this.addEvents();
		}

		private void setValues()
		{
			// Requires a non-empty selection whose first item is an AnnotationText; otherwise the
			// index or the cast throws.
			AnnotationText annotation = (AnnotationText)this.m_annotations.List.Selection[0];
			Font font = annotation.Font ?? new Font("Segoe UI", 9);
			// The picker gets a clone; only the temporary default font is disposed, because an
			// existing font belongs to the annotation.
			this.m_fontPicker.SelectedFont = (Font)font.Clone();
			if (annotation.Font == null) font.Dispose();
			this.m_fontPicker.SelectedColor = annotation.TextColor;
		}
		/// <summary>
		/// Static, so it touches only the annotations passed in; callers hand it a clone so the
		/// annotation never shares the picker's Font instance.
		/// </summary>
		private static void setValues(Annotations annotations, Font font, Color fontColor)
		{
			AnnotationText annotation = (AnnotationText)annotations.List.Selection[0];
			annotation.Font = font;
			annotation.TextColor = fontColor;
			annotations.List.UpdateSelection(true);
		}

		private void addEvents()
		{
			this.m_fontPicker.SelectedFontChanged += new EventHandler(this.m_fontPicker_SelectedFontChanged);
			// Font and colour changes share one handler, which writes both values each time.
			this.m_fontPicker.SelectedColorChanged += new EventHandler(this.m_fontPicker_SelectedFontChanged);
		}
		private void removeEvents()
		{
			this.m_fontPicker.SelectedFontChanged -= new EventHandler(this.m_fontPicker_SelectedFontChanged);
			this.m_fontPicker.SelectedColorChanged -= new EventHandler(this.m_fontPicker_SelectedFontChanged);
		}

		void m_fontPicker_SelectedFontChanged(object sender, EventArgs e)
		{
			this.removeEvents();

			setValues(this.m_annotations, (Font)this.m_fontPicker.SelectedFont.Clone(), this.m_fontPicker.SelectedColor);

			this.setValues();

			this.addEvents();
		}

		public override void LoadContainer()
		{
			this.SuspendLayout();

			this.m_fontPicker = new FontPicker() { DisplayCompact = true, ShowGradientBackground = false, Location = new Point(7, 7), Size = new Size(192, 80) };

			// our size
			this.Size = RequiredSize;

			// add our controls
			this.Controls.Add(this.m_fontPicker);

			this.ResumeLayout();
		}

		public override Size RequiredSize
		{
			get { return new Size (200, 90); }
		}
	}

	internal class LineStyleContainer : DravoTec.WinForms.Internal.UI.MenuContainer<LineStyleMenuForm>
	{
	}

	internal class LineStyleMenuForm : DropDownMenuForm
	{
		private Annotations m_annotations;
		private LineStyleButton m_lineStyle;
		private LineThicknessButton m_lineThickness;
		public override void LoadState(object state)
		{
			base.LoadState(state);

			if (this.m_annotations == null)
			{
				foreach (object obj in this.Chart.Extensions) {
					this.m_annotations = obj as Annotations;
					if(this.m_annotations != null)
						break;// exit out of this loop
				}
			}

			this.removeEvents();

			this.setValues();

			this.addEvents();
		}
		/// <summary>
		/// When IsTextTool reports true, Solid and width 1 are shown instead of the first selected
		/// annotation's border values.
		/// </summary>
		private void setValues ()
		{
			bool selectingText = this.m_annotations.List.IsTextTool();
			this.m_lineStyle.SelectedValue = selectingText ? DashStyle.Solid : this.m_annotations.List.Selection[0].Border.Style;
			this.m_lineThickness.SelectedValue = selectingText ? 1 : this.m_annotations.List.Selection[0].Border.Width;
		}

		private static void setValues(Annotations annotations, DashStyle style, int width)
		{
			// Index 0 is passed for both attributes; both values are written even when only one
			// control changed.
			annotations.List.Selection.SetAttributeValue(StdAttr.BorderStyle, 0, style);
			annotations.List.Selection.SetAttributeValue(StdAttr.BorderWidth, 0, width);
			annotations.List.UpdateSelection(true);
		}

		private void addEvents()
		{
			this.m_lineStyle.SelectedValueChanged += new EventHandler(this.m_lineStyle_SelectedValueChanged);
			this.m_lineThickness.SelectedValueChanged += new EventHandler(this.m_lineThickness_SelectedValueChanged);
		}

		private void removeEvents()
		{
			this.m_lineStyle.SelectedValueChanged -= new EventHandler(this.m_lineStyle_SelectedValueChanged);
			this.m_lineThickness.SelectedValueChanged -= new EventHandler(this.m_lineThickness_SelectedValueChanged);
		}

		void m_lineStyle_SelectedValueChanged(object sender, EventArgs e)
		{
			this.removeEvents();

			setValues(this.m_annotations, (DashStyle)this.m_lineStyle.SelectedValue, (int)this.m_lineThickness.SelectedValue);
			
			this.setValues();

			this.addEvents();
		}

		public override void LoadContainer()
		{
			// Created before SuspendLayout; layout is suspended only while the form is sized and
			// filled.
			this.m_lineStyle = new LineStyleButton() { Location = new Point(60, 30), Size = new Size(67, 23) };
			this.m_lineThickness = new LineThicknessButton() { Location = new Point(60, 60), Size = new Size(67, 23) };
			
			this.SuspendLayout();

			// our size
			this.Size = RequiredSize;

			// add our controls
			this.Controls.Add(this.m_lineStyle);
			this.Controls.Add(this.m_lineThickness);
			// also add in some static labels

			Label label1 = new Label() { AutoSize = false, Location = new Point(15, 33), Size = new Size(40, 23), Text="Style:" };
			// Labels sit at x 15, left of the buttons at x 60, and 3 pixels lower to line up with
			// them.
			Label label2 = new Label() { AutoSize = false, Location = new Point(15, 63), Size = new Size(40, 23), Text = "Width:" };
			this.Controls.Add(label1);
			this.Controls.Add(label2);

			this.ResumeLayout();
		}

		public override Size RequiredSize
		{
			get { return new Size(145, 180); }
		}

		/// <summary>
		/// Same steps as the style handler, so a thickness change also rewrites the current style.
		/// </summary>
		void m_lineThickness_SelectedValueChanged(object sender, EventArgs e)
		{
			this.removeEvents();

			setValues(this.m_annotations, (DashStyle)this.m_lineStyle.SelectedValue, (int)this.m_lineThickness.SelectedValue);
			this.setValues();

			this.addEvents();
		}
	}
}
