/*
 * Unit tests pin down Localizer's behaviour: lookup, culture-aware formatting, table merging, code
 * resolution, culture detection, change notification and key comparison against the fallback
 * language "fr". Each test builds its own instance, mostly through Create, so no state is shared
 * between tests.
 */
using System.Globalization;
using Xunit;

namespace DeskSuite.Localization.Tests;

public class LocalizerTests
{
	/// <summary>
	/// "fr" holds "bye" and "price", which "en" lacks, and "en" holds "typo", which "fr" lacks; the
	/// later key-comparison tests depend on this.
	/// </summary>
	private static Localizer Create()
	{
		var localizer = new Localizer();
		localizer.AddLanguage("fr", new Dictionary<string, string> { ["hello"] = "Bonjour", ["bye"] = "Au revoir", ["price"] = "{0:F2}" });
		localizer.AddLanguage("en", new Dictionary<string, string> { ["hello"] = "Hello", ["typo"] = "Oops" });
		return localizer;
	}

	[Fact]
	public void Get_UsesActiveLanguageThenFallbackThenKey()
	{
		var localizer = Create();
		localizer.SetLanguage("en");
		Assert.Equal("Hello", localizer["hello"]);
		// "bye" is absent from "en", so it comes from "fr"; an unknown key comes back as itself.
		Assert.Equal("Au revoir", localizer.Get("bye"));
		Assert.Equal("missing", localizer["missing"]);
	}

	[Fact]
	public void Format_UsesActiveCulture()
	{
		var localizer = Create();
		// Before any SetLanguage the French culture is active, so F2 rounds 3.14159 to "3,14" with
		// a comma separator.
		Assert.Equal("3,14", localizer.Format("price", 3.14159));
		localizer.SetLanguage("en");
		Assert.Equal("3.14", localizer.Format("price", 3.14159));
	}

	[Fact]
	public void AddLanguage_MergesTablesAndListsFallbackFirst()
	{
		var localizer = Create();
		// Codes match case-insensitively, so "DE" and "de" merge into one table, and
		// LanguageNameKey supplies its display name.
		localizer.AddLanguage("DE", new Dictionary<string, string> { ["hello"] = "Hallo" });
		localizer.AddLanguage("de", new Dictionary<string, string> { [Localizer.LanguageNameKey] = "Deutsch" });
		localizer.AddLanguage("ar", new Dictionary<string, string>());
		localizer.SetLanguage("de");
		Assert.Equal("Hallo", localizer["hello"]);
		// The fallback comes first, then ar, de, en; a language with no name entry shows its code.
		Assert.Equal([new("fr", "fr"), new("ar", "ar"), new("de", "Deutsch"), new("en", "en")], localizer.Languages);
	}

	[Fact]
	public void AddLanguageJson_ReadsObjectAndRejectsNull()
	{
		var localizer = new Localizer();
		localizer.AddLanguageJson("fr", new MemoryStream("""{ "hello": "Bonjour" }"""u8.ToArray()));
		Assert.Equal("Bonjour", localizer["hello"]);
		Assert.Throws<InvalidDataException>(() => localizer.AddLanguageJson("en", new MemoryStream("null"u8.ToArray())));
	}

	[Fact]
	public void LoadEmbedded_LoadsEachResourceUnderItsCode()
	{
		var localizer = new Localizer();
		localizer.LoadEmbedded(typeof(LocalizerTests).Assembly);
		Assert.Equal([new("fr", "Français"), new("de", "Deutsch"), new("en", "English")], localizer.Languages);
	}

	[Fact]
	public void Resolve_GivesNeutralCodeElseFallback()
	{
		var localizer = Create();
		// The region after a hyphen or underscore is dropped; unknown or blank codes give the
		// fallback.
		Assert.Equal("fr", localizer.Resolve("fr-BE"));
		Assert.Equal("en", localizer.Resolve("en_US"));
		Assert.Equal("fr", localizer.Resolve("xx"));
		Assert.Equal("fr", localizer.Resolve(" "));
	}

	[Fact]
	public void Detect_PrefersOsCultureThenEnglishThenFallback()
	{
		var localizer = Create();
		localizer.AddLanguage("de", new Dictionary<string, string>());
		Assert.Equal("de", localizer.Detect(CultureInfo.GetCultureInfo("de-AT")));
		// "ja" is not registered, so English wins; an empty localizer falls back to "fr".
		Assert.Equal("en", localizer.Detect(CultureInfo.GetCultureInfo("ja-JP")));
		Assert.Equal("fr", new Localizer().Detect(CultureInfo.GetCultureInfo("ja-JP")));
	}

	[Fact]
	public void SetLanguage_NotifiesOnlyOnChange()
	{
		var localizer = Create();
		var events = new List<string?>();
		localizer.PropertyChanged += (_, e) => events.Add(e.PropertyName);
		localizer.LanguageChanged += () => events.Add("changed");
		Assert.True(localizer.SetLanguage("en-US"));
		Assert.True(localizer.Is("EN"));
		// "en-US" resolves to "en"; re-setting "en" changes nothing, returns false and raises no
		// event.
		Assert.Equal(["", "Item", "Item[]", "changed"], events);
		events.Clear();
		Assert.False(localizer.SetLanguage("en"));
		Assert.Empty(events);
	}

	[Fact]
	public void MissingAndExtraKeys_CompareWithFallback()
	{
		var localizer = Create();
		Assert.Equal(["bye", "price"], localizer.MissingKeys("en"));
		Assert.Equal(["typo"], localizer.ExtraKeys("en"));
		// For an unregistered code, every fallback key counts as missing.
		Assert.Equal(["bye", "hello", "price"], localizer.MissingKeys("xx"));
	}
}
