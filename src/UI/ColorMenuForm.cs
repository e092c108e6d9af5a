/*
 * Drop-down colour menus built on one abstract form that hosts a hex colour picker and finds the
 * chart's Annotations extension when its state loads. When a colour is picked, the subclass's
 * ApplyColor pushes it to the annotation list, and then the command states are refreshed. The
 * border form passes false and the fill form passes true to SetDisplayColor. The container classes
 * only bind each form type to the generic menu container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SoftwareFX.WinForms.Internal.UI;
using DravoTec.WinForms.Internal.UI;
using System.Windows.Forms;

namespace DravoTec.WinForms.Annotation.UI
{
	internal abstract class ColorMenuForm : DropDownMenuForm
	{
		protected ColorMenuForm()
		{ }

		protected Annotations TargetAnnotations;
		private Color m_selectedColor;

		private HexColorPicker m_colorPicker;

		protected abstract void ApplyColor(Color value);

		public override void LoadState(object state)
		{
			base.LoadState(state);

			// The lookup runs only until it succeeds; if no Annotations extension is found, the
			// field ends null and is searched again on the next load.
			if (this.TargetAnnotations != null)
				return;

			foreach (object obj in this.Chart.Extensions) {
				this.TargetAnnotations = obj as Annotations;
				if(this.TargetAnnotations != null)
					break;// exit out of this loop
			}
		}

		public Color CurrentColor
		{
			get { return this.m_selectedColor; }
			set
			{
				this.m_selectedColor = value;
				this.ApplyColor(value);
			}
		}

		/// <summary>
		/// Applies the picked colour without storing it, so CurrentColor reflects only values
		/// assigned through the property.
		/// </summary>
		private void m_colorPicker_OnSelectedColorChanged(object sender, EventArgs e)
		{
			HexColorPicker colorPicker = (HexColorPicker)sender;
			this.ApplyColor(colorPicker.SelectedColor);
			this.TargetAnnotations.CmdsUI.UpdateCommandStates();
		}
		public override void LoadContainer()
		{
			this.SuspendLayout();

			this.m_colorPicker = new HexColorPicker(Color.Black) { ShowLargePicker = true };
			this.m_colorPicker.OnSelectedColorChanged += new EventHandler(this.m_colorPicker_OnSelectedColorChanged);
			this.Controls.Add(this.m_colorPicker);
			this.Size = this.m_colorPicker.Size;

			this.ResumeLayout();
		}
		
		public override Size RequiredSize
		{
			get { return new Size(145, 180); }
		}
	}

	internal class BorderColorContainer : DravoTec.WinForms.Internal.UI.MenuContainer<BorderColorMenuForm>
	{
	}

	internal class BorderColorMenuForm : ColorMenuForm
	{
		protected override void ApplyColor(Color value)
		{
			this.TargetAnnotations.List.SetDisplayColor(value, false);
		}
	}

	internal class FillColorContainer : DravoTec.WinForms.Internal.UI.MenuContainer<FillColorMenuForm>
	{
	}

	internal class FillColorMenuForm : ColorMenuForm
	{
		protected override void ApplyColor(Color value)
		{
			this.TargetAnnotations.List.SetDisplayColor(value, true);
		}
	}
}
