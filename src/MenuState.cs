namespace DravoTec.WinForms.Annotation
{
	internal enum MenuState
	{
		Closed,
		Opening,
		Open,
	}
}
