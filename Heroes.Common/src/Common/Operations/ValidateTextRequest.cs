/*
 * Defines the temporary errors that text checks can raise and the validation request (code 38),
 * which carries a text and a type string. Each error turns itself into a message by looking up the
 * localized text named after its runtime class, then fills placeholders from its serialized
 * fields.
 */
using System;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	[JsonObject]
	public class TempErrorException : Exception
	{
		/// <summary>
		/// GetType().Name yields the runtime subclass name, so each subclass is looked up under its
		/// own localization key.
		/// </summary>
		public virtual string ToLocalizedText(Localization locale)
		{
			return locale.GetTextForce(GetType().Name);
		}
	}

	public class TextLengthNotValidException : TempErrorException
	{
		/// <summary>
		/// JsonProperty on the private bounds keeps them when the exception is serialized, so the
		/// receiving side can still fill in the message.
		/// </summary>
		[JsonProperty]
		int _minLength;

		[JsonProperty]
		int _maxLength;

		public TextLengthNotValidException(int minLength, int maxLength)
		{
			_minLength = minLength;
			_maxLength = maxLength;
		}
		
		/// <summary>
		/// Substitutes both bounds; for example, bounds 3 and 16 turn %min_length% into 3 and
		/// %max_length% into 16.
		/// </summary>
		public override string ToLocalizedText(Localization locale)
		{
			return base.ToLocalizedText(locale).Replace("%min_length%", _minLength.ToString()).Replace("%max_length%", _maxLength.ToString());
		}
	}

	public class TextHasInvalidCharactersException : TempErrorException
	{
		[JsonProperty]
		string _chars;
		public TextHasInvalidCharactersException(string chars)
		{
			_chars = chars;
		}
		
		public override string ToLocalizedText(Localization locale)
		{
			return base.ToLocalizedText(locale).Replace("%invalid_chars%", _chars.ToString());
		}		
	}

	public class TextHasInvalidWhitespaceException : TempErrorException
	{
		
	}

	public class TextStartsWithWhitespaceException : TempErrorException
	{
		
	}
	
	public class TextTooLongException : TempErrorException
	{

	}

	public class TextLineCountNotValidException : TempErrorException
	{
		[JsonProperty]
		int _count;

		public TextLineCountNotValidException(int count)
		{
			_count = count;
		}

		public override string ToLocalizedText(Localization locale)
		{
			return base.ToLocalizedText(locale).Replace("%max_lines%", _count.ToString());
		}
	}

	public class ValidateTextRequest : IOperation
	{
		public int Code
		{
			get { return 38; }
		}

		[JsonProperty]
		public string Type { get; set; }

		[JsonProperty]
		public string Text { get; set; }
	}
}
