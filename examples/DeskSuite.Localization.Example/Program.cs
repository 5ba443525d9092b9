using System.Globalization;
using System.Reflection;
using DeskSuite.Localization;

// Ce que fait l'EXE de la suite : charger ses traductions embarquées, remplir le sélecteur,
// puis changer de langue à chaud (chaque argument est un code de culture).
var localizer = Localizer.Current;
localizer.LoadEmbedded(Assembly.GetExecutingAssembly());
Console.WriteLine($"Langues : {string.Join(", ", localizer.Languages)}");
// LanguageChanged fires only when the resolved language differs, so a repeated code prints nothing
// here.
localizer.LanguageChanged += () => Console.WriteLine($"Langue active : {localizer.Language}");

// With no arguments, the OS interface culture picks one of the loaded languages.
string[] codes = args.Length > 0 ? args : [localizer.Detect(CultureInfo.CurrentUICulture)];
foreach (var code in codes)
{
	localizer.SetLanguage(code);
	Console.WriteLine(localizer["save"]);
	Console.WriteLine(localizer.Format("total", 1234.5m));
}
