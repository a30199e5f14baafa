namespace Privivio
{
	/// <summary>Provides the U.K. implementation for <see cref="Privivio.CommandLineLocalization"/>.</summary>
	internal sealed class CommandLineLocalization_enGB : CommandLineLocalization_en
	{
		/// <summary>Creates a new instance of the command-line localizer.</summary>
		public CommandLineLocalization_enGB() : base(2057) {}
	}
}
