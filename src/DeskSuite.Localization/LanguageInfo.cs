namespace DeskSuite.Localization;

/// <summary>
/// Langue disponible dans le sélecteur : code de culture (clé du dictionnaire)
/// et nom affiché dans la langue elle-même (« Français », « English »…). Le nom natif est
/// lu depuis la chaîne réservée <see cref="Localizer.LanguageNameKey"/> du fichier JSON,
/// ce qui permet d'ajouter une langue sans toucher le code.
/// </summary>
public sealed record LanguageInfo(string Code, string NativeName)
{
	/// <summary>
	/// Lists and combo boxes without an item template show the native name, not the code.
	/// </summary>
	public override string ToString() => NativeName;
}
