/*
 * Declares the delegate signature for handlers of error events.
 */
namespace ForeignMigratorCore.Logger
{
	#region Delegates
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs args);
	#endregion

}
