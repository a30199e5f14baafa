namespace Privivio
{
	/// <summary>Provides the U.S. implementation for <see cref="Privivio.CommandLineLocalization"/>.</summary>
	internal sealed class CommandLineLocalization_enUS : CommandLineLocalization_en
	{
		/// <summary>Creates a new instance of the command-line localizer.</summary>
		public CommandLineLocalization_enUS() : base(1033) {}
	}
}
