/*
 * A MAUI content view whose layout comes from paired XAML.
 */
using Microsoft.Maui.Controls;

namespace PrireTix.Views;

public partial class SessionProfileEditorView : ContentView
{
	public SessionProfileEditorView()
	{
		// Builds the controls declared in that XAML.
		InitializeComponent();
	}
}
