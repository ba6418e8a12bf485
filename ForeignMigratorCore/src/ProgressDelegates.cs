namespace ForeignMigratorCore
{
	// Reports migration progress
	public delegate void StepProgressDelegate(string title, int step);

	// Instructs the progress bar to start progress processing
	public delegate void StartProgressDelegate(string title, string description, int total);

}
