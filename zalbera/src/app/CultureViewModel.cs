/*
 * View model that shows one culture's native, English and three-letter Windows names, and can
 * strip the parenthesised part from both names. Setting IsUnique rewrites Name and EnglishName
 * from the stored CultureInfo, and each name's change callback raises notifications for the name
 * and for the properties derived from it.
 */
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text.RegularExpressions;
using zalbera.utilities.controls;

namespace zalbera.app
{
	[Export]
	public class CultureViewModel : ItemViewModel
	{
		private string _name;
		private string _englishName;
		private bool _isUnique;

		public CultureInfo CultureInfo { get; }

		public string Name
		{
			get => _name;
			set => UpdateProperty(ref _name, value, OnNameChanged);
		}

		private void OnNameChanged(string old, string @new)
		{
			NotifyOfPropertyChange(nameof(Name));
			NotifyOfPropertyChange(nameof(NameToolTip));
		}

		public string NameToolTip => Name;

		/// <summary>
		/// False when the two names match ignoring case, for example English and English, so the
		/// view can hide a duplicate.
		/// </summary>
		public bool ShowEnglishName => !string.Equals(Name, EnglishName, System.StringComparison.InvariantCultureIgnoreCase);

		public string EnglishName
		{
			get => _englishName;
			set => UpdateProperty(ref _englishName, value, OnEnglishNameChanged);
		}

		private void OnEnglishNameChanged(string old, string @new)
		{
			NotifyOfPropertyChange(nameof(EnglishName));
			NotifyOfPropertyChange(nameof(EnglishNameToolTip));
			NotifyOfPropertyChange(nameof(ShowEnglishName));
		}

		public string EnglishNameToolTip => EnglishName;

		public string AbbreviatedName => CultureInfo.ThreeLetterWindowsLanguageName;

		public string AbbreviatedToolTip => AbbreviatedName;

		public bool IsUnique
		{
			get => _isUnique;
			set => UpdateProperty(ref _isUnique, value, OnIsUniqueChanged);
		}

		public CultureViewModel(CultureInfo cultureInfo)
		{
			CultureInfo = cultureInfo;
			Name = CultureInfo.NativeName;
			EnglishName = CultureInfo.EnglishName;
		}

		private void OnIsUniqueChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange(nameof(IsUnique));
			// Both names are rebuilt from CultureInfo rather than from their current values, so
			// clearing IsUnique restores the full text.
			Name = @new ? RemoveCountry(CultureInfo.NativeName) : CultureInfo.NativeName;
			EnglishName = @new ? RemoveCountry(CultureInfo.EnglishName) : CultureInfo.EnglishName;
		}

		/// <summary>
		/// The greedy prefix backtracks so that the group starts at the last opening parenthesis
		/// that has a closing one after it; English (United States) yields (United States), which
		/// is then removed and trimmed to leave English.
		/// </summary>
		private static readonly Regex CountryExpression = new Regex(@"^.*(?<country>\(.*\)).*?", RegexOptions.IgnoreCase);

		private static string RemoveCountry(string input)
		{
			try
			{
				var groups = CountryExpression.Matches(input);
				if (groups.Count > 0)
				{
					var country = groups[0].Groups["country"].Value;
					return input.Replace(country, string.Empty).Trim();
				}
			}
			catch { } // do nothing

			// Reached when nothing matches, for example when there are no parentheses, or when
			// matching throws, as on null input; the input then comes back unchanged.
			return input;
		}
	}
}
