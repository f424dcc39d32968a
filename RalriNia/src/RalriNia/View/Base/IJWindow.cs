using System.Windows;

namespace RalriNia.View.Base
{
	/// <summary>
	/// Lets a page show or hide its window's overlay.
	/// </summary>
	public interface IJWindow
	{
		void SetOverlay(Visibility value);
	}
}
