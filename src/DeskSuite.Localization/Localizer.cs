using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace DeskSuite.Localization;

/// <summary>
/// Gestionnaire de localisation par code de culture (<c>fr</c>, <c>en</c>, <c>de</c>…) :
/// tables de texte + changement de langue à chaud.
///
/// Les chaînes viennent de fichiers JSON (<c>i18n/&lt;code&gt;.json</c> embarqué) ; on peut
/// aussi les injecter directement via <see cref="AddLanguage"/>. Une valeur absente se replie
/// sur la langue de repli (français) puis sur la clé elle-même, bruyante si on la voit à
/// l'écran pendant la recette. Signaler <see cref="INotifyPropertyChanged"/> (indexeur) et
/// émettre <see cref="LanguageChanged"/> permet aux vues de se rafraîchir sans redémarrage.
/// </summary>
public sealed class Localizer : INotifyPropertyChanged
{
	/// <summary>Instance partagée par tous les composants (chaque fenêtre peut aussi en recevoir une).</summary>
	public static Localizer Current { get; } = new("fr");

	/// <summary>Préfixe des ressources embarquées : <c>i18n/fr.json</c>, <c>i18n/en.json</c>…</summary>
	public const string ResourcePrefix = "i18n/";

	/// <summary>Chaîne réservée : le nom de la langue, affiché dans le sélecteur.</summary>
	public const string LanguageNameKey = "_language";

	private const string IndexerName = "Item";

	/// <summary>
	/// Language codes match case-insensitively, but keys inside each table are ordinal (see
	/// AddLanguage).
	/// </summary>
	private readonly Dictionary<string, Dictionary<string, string>> _tables = new(StringComparer.OrdinalIgnoreCase);
	private readonly List<LanguageInfo> _languages = [];

	public Localizer(string fallbackLanguage = "fr")
	{
		// Lowercased because Languages entries and the selector sort compare codes with ordinal
		// ==.
		FallbackLanguage = fallbackLanguage.ToLowerInvariant();
		Language = FallbackLanguage;
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>Levé après un changement de langue (l'indexeur est aussi notifié pour le binding XAML).</summary>
	public event Action? LanguageChanged;

	/// <summary>Langue de repli, utilisée quand une clé manque dans la langue active.</summary>
	public string FallbackLanguage { get; }

	/// <summary>Code de la langue active (celui des bindings <c>{Binding [key]}</c>, en minuscules).</summary>
	public string Language { get; private set; }

	/// <summary>
	/// Throws CultureNotFoundException if Language is not a culture name .NET recognises.
	/// </summary>
	public CultureInfo Culture => CultureInfo.GetCultureInfo(Language);

	/// <summary>Langues proposées dans le sélecteur (repli d'abord, puis par code). Lecture seule.</summary>
	public IReadOnlyList<LanguageInfo> Languages => _languages;

	/// <summary>Indexeur pour <c>{Binding [key]}</c> : notifié via <c>PropertyChangedEventArgs(string.Empty)</c>, <c>"Item"</c> et <c>"Item[]"</c>.</summary>
	public string this[string key] => Get(key);

	public string Get(string key)
	{
		if (_tables.TryGetValue(Language, out var table) && table.TryGetValue(key, out var value))
		{
			return value;
		}

		if (!string.Equals(Language, FallbackLanguage, StringComparison.OrdinalIgnoreCase)
			&& _tables.TryGetValue(FallbackLanguage, out var fallback) && fallback.TryGetValue(key, out value))
		{
			return value;
		}

		return key;
	}

	/// <summary>Texte à paramètres (<c>{0}</c>, <c>{1:F2}</c>…), formaté avec la culture active.</summary>
	public string Format(string key, params object[] args) => string.Format(Culture, Get(key), args);

	/// <summary>Vrai si <paramref name="code" /> est la langue active (utile à l'état d'un bouton bascule).</summary>
	public bool Is(string code) => string.Equals(Language, code, StringComparison.OrdinalIgnoreCase);

	/// <summary>Déclare une langue et ses chaînes (le code est normalisé en minuscules, cumul au second appel).</summary>
	public void AddLanguage(string code, IReadOnlyDictionary<string, string> strings)
	{
		code = code.ToLowerInvariant();
		if (!_tables.TryGetValue(code, out var table))
		{
			// Ordinal keys: "Title" and "title" are two different strings.
			table = new Dictionary<string, string>(StringComparer.Ordinal);
			_tables[code] = table;
		}

		foreach (var (key, value) in strings)
		{
			// A later call overwrites matching keys and keeps keys it does not mention.
			table[key] = value;
		}

		// Read from the merged table, so a later call without _language keeps the earlier name; a
		// missing or blank name shows the code.
		var name = table.TryGetValue(LanguageNameKey, out var nativeName) && !string.IsNullOrWhiteSpace(nativeName) ? nativeName : code;
		// Replace rather than append, so repeated calls leave one entry per code.
		_languages.RemoveAll(l => l.Code == code);
		_languages.Add(new LanguageInfo(code, name));
		// Fallback first, then ordinal by code: with fallback fr, codes en, de, fr sort as fr, de,
		// en.
		_languages.Sort((a, b) => a.Code == FallbackLanguage ? -1
			: b.Code == FallbackLanguage ? 1
			: string.CompareOrdinal(a.Code, b.Code));
	}

	/// <summary>Charge et déclare les chaînes depuis un JSON <c>{ "cle": "valeur" }</c>.</summary>
	public void AddLanguageJson(string code, Stream json)
	{
		// Only a JSON null document yields null here; malformed JSON or non-string values throw
		// JsonException instead.
		var strings = JsonSerializer.Deserialize<Dictionary<string, string>>(json)
			?? throw new InvalidDataException($"Fichier de langue « {code} » vide ou invalide.");
		AddLanguage(code, strings);
	}

	/// <summary>Charge toutes les ressources <c>i18n/&lt;code&gt;.json</c> d'un assembly (l'EXE appelle <c>Localizer.Current.LoadEmbedded(Assembly.GetExecutingAssembly())</c>).</summary>
	public void LoadEmbedded(Assembly assembly)
	{
		foreach (var name in assembly.GetManifestResourceNames())
		{
			// The prefix is matched case-sensitively, the extension in any case.
			if (!name.StartsWith(ResourcePrefix, StringComparison.Ordinal)
				|| !name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			// "i18n/fr.json" gives "fr"; AddLanguage lowercases it.
			var code = name[ResourcePrefix.Length..^".json".Length];
			using var stream = assembly.GetManifestResourceStream(name)!;
			AddLanguageJson(code, stream);
		}
	}

	/// <summary>
	/// Code de la langue chargée qui correspond à <paramref name="code" /> (la version neutre
	/// d'une culture, soit « fr-BE » → « fr »). Sinon, on se replie sur la langue de repli.
	/// </summary>
	public string Resolve(string? code)
	{
		if (string.IsNullOrWhiteSpace(code))
		{
			return FallbackLanguage;
		}

		// Only the part before the first - or _ counts: "pt_BR" and "pt-PT" both give "pt".
		var neutral = code.Split('-', '_')[0].ToLowerInvariant();
		return _tables.ContainsKey(neutral) ? neutral : FallbackLanguage;
	}

	/// <summary>
	/// Langue suggérée au premier lancement (sur le PC du technicien) : la culture OS si on la
	/// connaît, sinon anglais s'il est chargé, sinon la langue de repli.
	/// </summary>
	public string Detect(CultureInfo osCulture)
	{
		// Only the ISO language part is used: fr-CA gives "fr".
		var neutral = osCulture.TwoLetterISOLanguageName.ToLowerInvariant();
		if (_tables.ContainsKey(neutral))
		{
			return neutral;
		}

		return _tables.ContainsKey("en") ? "en" : FallbackLanguage;
	}

	/// <summary>
	/// Passe à la langue <paramref name="code" /> (repli si inconnue) et prévient tout le
	/// monde. Vrai si la langue active a changé.
	/// </summary>
	public bool SetLanguage(string code)
	{
		var resolved = Resolve(code);
		// Same resolved language: no notification is raised.
		if (resolved == Language)
		{
			return false;
		}

		Language = resolved;
		// An empty name means every property changed; "Item" and "Item[]" cover bindings that
		// watch the indexer under either name.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
		// Raised after Language is set and bindings are notified, so handlers read the new
		// language.
		LanguageChanged?.Invoke();
		return true;
	}

	/// <summary>
	/// Clés présentes dans le repli (référence) mais absentes de la langue <paramref name="code" />.
	/// </summary>
	public IReadOnlyList<string> MissingKeys(string code)
	{
		if (!_tables.TryGetValue(FallbackLanguage, out var reference))
		{
			return [];
		}

		// The table stays null for an unknown code, so every reference key is reported missing.
		_tables.TryGetValue(code, out var table);
		return reference.Keys.Where(k => table is null || !table.ContainsKey(k))
			.OrderBy(k => k, StringComparer.Ordinal).ToList();
	}

	/// <summary>
	/// Clés présentes dans la langue <paramref name="code" /> mais absentes du repli — signe
	/// d'une faute de frappe dans la traduction.
	/// </summary>
	public IReadOnlyList<string> ExtraKeys(string code)
	{
		if (!_tables.TryGetValue(code, out var table))
		{
			return [];
		}

		// Without a fallback table, every key of the language counts as extra.
		_tables.TryGetValue(FallbackLanguage, out var reference);
		return table.Keys.Where(k => reference is null || !reference.ContainsKey(k))
			.OrderBy(k => k, StringComparer.Ordinal).ToList();
	}
}
