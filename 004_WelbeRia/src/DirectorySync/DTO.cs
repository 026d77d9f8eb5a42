/*
 * Defines the data objects passed between agents: SID maps, operation results, user profile lists,
 * runbook records, status updates and logs, and a signed payload whose byte-array properties are
 * Base64 views over its string properties. Most classes are property bags over backing fields, and
 * several derive from AgentMessage, which adds AgentType and Certificate. MarkdownFormatter adds
 * extension methods on LocalizedText that take its text for a culture and return either
 * token-filled Markdown or HTML with a style block. Links written as ((text)(target)) are
 * rewritten first, {name} placeholders are filled from properties marked with TokenAttribute, and
 * Markdig renders the result.
 */
using Markdig;

using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

namespace DirectorySync

{
	/// <summary>
	/// SidsDictionary starts null, and nothing here creates it, so readers must handle a missing
	/// map.
	/// </summary>
	public class SidMapping : AgentMessage {
		private System.Collections.Generic.Dictionary<string, string> _sidsDictionary;

		public System.Collections.Generic.Dictionary<string, string>  SidsDictionary
		{	
			get
			{
				return _sidsDictionary;
			}
			set
			{
				_sidsDictionary = value;
			}
		}
	}

	/// <summary>
	/// JSON carries only ErrorMessage, Payload and Signature; PasswordHash and PasswordSalt are
	/// JsonIgnore byte views stored as Base64 in ErrorMessage and Payload.
	/// </summary>
	public class SignedPayload : ICredentialHash
	{
		private string _errorMessage;
		private string _payload;
		private string _signature;

		public string  ErrorMessage
		{	
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
			}
		}
		public string  Payload
		{	
			get
			{
				return _payload;
			}
			set
			{
				_payload = value;
			}
		}
		public string  Signature
		{	
			get
			{
				return _signature;
			}
			set
			{
				_signature = value;
			}
		}
		/// <summary>
		/// Reading decodes ErrorMessage with Convert.FromBase64String, so error text that is not
		/// valid Base64 throws FormatException; a null string reads as null. Writing null stores
		/// TextHolder.Value rather than null.
		/// </summary>
		[System.Text.Json.Serialization.JsonIgnore]
		public byte[] PasswordHash {
			get {
				return (((this.ErrorMessage != null)) ? System.Convert.FromBase64String(this.ErrorMessage) : null);
			}
			set {
				this.ErrorMessage = ((value != null) ? System.Convert.ToBase64String(value) : TextHolder.Value);
			}
		}
		/// <summary>
		/// Same scheme over Payload: bytes {1,2,3} are stored as "AQID" and read back as the same
		/// three bytes; writing null stores TextHolder.Value.
		/// </summary>
		[System.Text.Json.Serialization.JsonIgnore]
		public byte[] PasswordSalt {
			get {
				return (((this.Payload != null)) ? System.Convert.FromBase64String(this.Payload) : null);
			}
			set {
				this.Payload = ((value == null) ? TextHolder.Value : System.Convert.ToBase64String(value));
			}
		}
	}

	/// <summary>
	/// Both properties default to the enum's zero value and null until set.
	/// </summary>
	public abstract class AgentMessage
	{
		private WelbeRia.PowerSyncPro.Agents.AgentType _agentType;
		private byte[] _certificate;

		public WelbeRia.PowerSyncPro.Agents.AgentType  AgentType
		{
			get
			{
				return _agentType;
			}
			set
			{
				_agentType = value;
			}
		}
		public byte[] Certificate
		{
			get
			{
				return _certificate;
			}
			set
			{
				_certificate = value;
			}
		}
	}

	public class DomainChangeRequest : AgentInfoBase
	{
		private string _newDomain;

		public string  NewDomain
		{	
			get
			{
				return _newDomain;
			}
			set
			{
				_newDomain = value;
			}
		}
	}

	/// <summary>
	/// Succeeded is false until set, so a result built without setting it reads as a failure.
	/// </summary>
	public class OperationResult : AgentMessage {
		private bool _succeeded;
		private string _errorMessage;

		public bool  Succeeded
		{	
			get
			{
				return _succeeded;
			}
			set
			{
				_succeeded = value;
			}
		}
		public string  ErrorMessage
		{	
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
			}
		}
	}

	public class UserProfileCollection : AgentInfoBase {
		private System.Collections.Generic.List<UserProfile> _profiles;

		/// <summary>
		/// Profiles starts as an empty list, so callers can add to it without a null check unless
		/// the setter later assigns null.
		/// </summary>
		public UserProfileCollection()
		{
			this.Profiles = new List<UserProfile>();
		}
		public System.Collections.Generic.List<UserProfile> Profiles
		{	
			get
			{
				return _profiles;
			}
			set
			{
				_profiles = value;
			}
		}
	}
	public class UserProfile {
		private string _profilePath;
		private string _sid;
		private string _userName;
		/// <summary>
		/// Nullable, so a profile can be listed with no logon time recorded.
		/// </summary>
		private System.Nullable<System.DateTime> _localLogonTime;
		private string _profileDirectory;
		private bool _harvestComplete;

		public string  ProfilePath
		{	
			get
			{
				return _profilePath;
			}
			set
			{
				_profilePath = value;
			}
		}
		public string Sid
		{
			get
			{
				return _sid;
			}
			set
			{
				_sid = value;
			}
		}
		public string UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				_userName = value;
			}
		}
		public System.Nullable<System.DateTime> LocalLogonTime
		{
			get
			{
				return _localLogonTime;
			}
			set
			{
				_localLogonTime = value;
			}
		}
		public string ProfileDirectory
		{
			get
			{
				return _profileDirectory;
			}
			set
			{
				_profileDirectory = value;
			}
		}
		public bool HarvestComplete
		{
			get
			{
				return _harvestComplete;
			}
			set
			{
				_harvestComplete = value;
			}
		}
	}

	public static class MarkdownFormatter
	{
		/// <summary>
		/// The lazy quantifier keeps each match to one placeholder: "{A} and {B}" gives "{A}" and
		/// "{B}", not one span over both; "{}" does not match because at least one character is
		/// required.
		/// </summary>
		private static Regex TokenPattern = new Regex(@"\{(.+?)\}");
		/// <summary>
		/// Matches links such as "((Help)(help.md))"; the lazy groups stop at the first ")(" and
		/// the first "))".
		/// </summary>
		private static Regex LinkPattern = new Regex(@"\(\((.+?)\)\((.+?)\)\)");

		/// <summary>
		/// Fills tokens only; the text stays Markdown, links stay in ((text)(target)) form and
		/// nothing is rendered to HTML.
		/// </summary>
		public static string FormatMarkdown<TModel>(this LocalizedText text, TModel model, System.Globalization.CultureInfo culture = null)
			where TModel : class
	  {
			return MarkdownFormatter.ReplaceTokens<TModel>(text.GetValue(culture), model);
		}
		/// <summary>
		/// Renders without token replacement, so any {name} left in the text reaches Markdig
		/// unchanged. Links are converted first because Markdig reads only the [text](target) form.
		/// </summary>
		public static string ToHtml(this LocalizedText text, System.Globalization.CultureInfo culture = null)
		{
			return WrapWithStyle(Markdown.ToHtml(ConvertLinks(text.GetValue(culture)), (MarkdownPipeline)null, MarkdownContextHolder.Value));
		}
		/// <summary>
		/// Order is links, then tokens, then rendering, so placeholders inside a link's text or
		/// target are filled as well.
		/// </summary>
		public static string FormatMarkdownTemplate<TModel>(this LocalizedText text, TModel model, System.Globalization.CultureInfo culture = null)
			where TModel : class
	  {
			return WrapWithStyle(Markdown.ToHtml(ReplaceTokens<TModel>(ConvertLinks(text.GetValue(culture)), model), (MarkdownPipeline)null, MarkdownContextHolder.Value));
		}
		/// <summary>
		/// Combines a fixed style block (16px Segoe UI on a white background) with the rendered
		/// HTML through StringPairConcatenator.
		/// </summary>
		private static string WrapWithStyle(this string html)
		{
			return StringPairConcatenator.Concatenate("\r\n<style>\r\n    html {\r\n        font-size: 16px;\r\n        background:#fff;\r\n        font-family: Segoe UI;\r\n    }\r\n</style>\r\n", html);
		}
		private static string ConvertLinks(this string markdown)
		{
			System.Collections.IEnumerator enumerator = MarkdownFormatter.LinkPattern.Matches(markdown).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					System.Text.RegularExpressions.Match match = MatchCaster.AsMatch(enumerator.Current);
					// "((Help)(help.md))" becomes "[Help](help.md)"; the three replacements act on
					// the matched text only.
					string link = match.Value.Replace("((", "[").Replace(")(", "](").Replace("))", ")");
					// Replace changes every occurrence in the text, so a link that appears twice
					// is converted at its first match and the second match finds nothing left to
					// change.
					markdown = markdown.Replace(match.Value, link);
				}
			}
			finally
			{
				System.IDisposable disposable = DisposableCaster.TryCast(enumerator);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return markdown;
		}
		private static string ReplaceTokens<TModel>(this string text, TModel model)
			where TModel : class
	  {
			MatchCollection matches = MarkdownFormatter.TokenPattern.Matches(text);
			// PropertyInfoCache.Value is used when it is non-null; otherwise properties are read
			// by reflection at the first match and kept for the rest of the loop. Because
			// typeof(TModel) is used, the declared type and not the model's runtime type decides
			// which properties are seen.
			System.Reflection.PropertyInfo[] properties = PropertyInfoCache.Value;
			System.Collections.IEnumerator enumerator = matches.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					System.Text.RegularExpressions.Match match = MatchCaster.AsMatch(enumerator.Current);
					if (properties == null)
					{
						properties = typeof(TModel).GetProperties();
					}
					bool found = false;
					System.Reflection.PropertyInfo[] candidates = properties;
					// The first property whose TokenAttribute name equals the placeholder wins,
					// and the break ends the search.
					for (int i = 0; i < (int)PropertyInfoCounter.GetLength(candidates); i++)
					{
						System.Reflection.PropertyInfo property = candidates[i];
						TokenAttribute token = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<TokenAttribute>(property);
						if (token != null)
						{
							// For match "{UserName}" the compared text is "UserName".
							if (StringEqualityChecker.AreEqual(token.TokenName, match.Value.Replace("{", string.Empty).Replace("}", string.Empty)))
							{
								// Properties of the types from DateTimeHandle,
								// DateTimeOffsetHandle or DateTimeKindHandle are parsed from their
								// string form with DateTime.Parse and written back with
								// DateTime.ToString, so the output uses the current culture's
								// default date format.
								if (TypeEqualityChecker.AreEqual(property.PropertyType, System.Type.GetTypeFromHandle(DateTimeHandle.GetTypeHandle()))
									|| TypeEqualityChecker.AreEqual(property.PropertyType, System.Type.GetTypeFromHandle(DateTimeOffsetHandle.GetTypeHandle()))
									|| TypeEqualityChecker.AreEqual(property.PropertyType, System.Type.GetTypeFromHandle(DateTimeKindHandle.GetTypeHandle())))
								{
									System.DateTime date = System.DateTime.Parse(property.GetValue(model).ToString());
									text = text.Replace(match.Value, date.ToString());
								}
								else if (property.GetValue(model) != null)
								{
									object value = property.GetValue(model);
									text = text.Replace(match.Value, value == null ? TextHolder.Value : value.ToString());
								}
								else
								{
									// A matched property with a null value becomes
									// StringJoiner.Concatenate of "?", the placeholder and "?", so
									// the gap stays visible in the output.
									text = text.Replace(match.Value, StringJoiner.Concatenate("?", match.Value, "?"));
								}
								found = true;
								break;
							}
						}
					}
					if (!found)
					{
						// With no matching property, every brace still in the whole text becomes a
						// square bracket, not just this token, so "{Unknown}" turns into
						// "[Unknown]".
						text = text.Replace("{", "[").Replace("}", "]");
					}
				}
			}
			finally
			{
				System.IDisposable disposable = DisposableCaster.TryCast(enumerator);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return text;
		}
	}

	/// <summary>
	/// Allowed only on properties; ReplaceTokens reads it to bind placeholder names to model
	/// properties.
	/// </summary>
	[System.AttributeUsage(AttributeTargets.Property)]
	public class TokenAttribute : System.Attribute
	{
		public TokenAttribute(string tokenName)
		{
			this.TokenName = tokenName;
		}
		public string TokenName
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Both values are LocalizedText, which the MarkdownFormatter extensions can turn into Markdown
	/// or HTML.
	/// </summary>
	public class LegalNotice {
		private LocalizedText _legalNoticeCaption;
		private LocalizedText _legalNoticeText;

		public LocalizedText  LegalNoticeCaption
		{	
			get
			{
				return _legalNoticeCaption;
			}
			set
			{
				_legalNoticeCaption = value;
			}
		}
		public LocalizedText LegalNoticeText
		{
			get
			{
				return _legalNoticeText;
			}
			set
			{
				_legalNoticeText = value;
			}
		}
	}
	public class PackageDeviceRecord : AgentInfoBase {
		/// <summary>
		/// RunbookId is Guid.Empty until set.
		/// </summary>
		private System.Guid _runbookId;
		private string _packageDeviceName;

		public System.Guid  RunbookId
		{	
			get
			{
				return _runbookId;
			}
			set
			{
				_runbookId = value;
			}
		}
		public string PackageDeviceName
		{
			get
			{
				return _packageDeviceName;
			}
			set
			{
				_packageDeviceName = value;
			}
		}
	}

	public class RunbookLog : AgentInfoBase {
		/// <summary>
		/// LogEntries starts null; no constructor creates the list.
		/// </summary>
		private System.Collections.Generic.List<RunbookLogEntry> _logEntries;

		public System.Collections.Generic.List<RunbookLogEntry>  LogEntries
		{	
			get
			{
				return _logEntries;
			}
			set
			{
				_logEntries = value;
			}
		}
	}

	public class RunbookStatusUpdate
	{
		private System.Guid _runbookId;
		private System.Nullable<ProgressStage> _phase;
		private System.DateTimeOffset _lastUpdate;
		private string _lastError;
		private OperationOutcome _status;

		public System.Guid  RunbookId
		{	
			get
			{
				return _runbookId;
			}
			set
			{
				_runbookId = value;
			}
		}
		public System.Nullable<ProgressStage> Phase
		{
			get
			{
				return _phase;
			}
			set
			{
				_phase = value;
			}
		}
		public System.DateTimeOffset LastUpdate
		{
			get
			{
				return _lastUpdate;
			}
			set
			{
				_lastUpdate = value;
			}
		}
		public string LastError
		{
			get
			{
				return _lastError;
			}
			set
			{
				_lastError = value;
			}
		}
		public OperationOutcome Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}
		/// <summary>
		/// Returns true only when RunbookId matches, Phase matches, and
		/// DateTimeOffsetComparer.IsEarlierThan returns true for this LastUpdate against other's
		/// LastUpdate; Status and LastError are not compared. other must not be null, because its
		/// properties are read without a check.
		/// </summary>
		public bool IsSameStatus(RunbookStatusUpdate other)
		{
			if (GuidComparer.AreEqual(this.RunbookId, other.RunbookId))
			{
				System.Nullable<ProgressStage> phase = this.Phase;
				System.Nullable<ProgressStage> otherPhase = other.Phase;
				// GetValueOrDefault alone would treat null as equal to the enum's zero value; the
				// HasValue comparison separates them, so two nulls match but a null and a value do
				// not. The single & evaluates both sides.
				if ((phase.GetValueOrDefault() == otherPhase.GetValueOrDefault()) & phase.HasValue == otherPhase.HasValue)
				{
					return DateTimeOffsetComparer.IsEarlierThan(this.LastUpdate, other.LastUpdate);
				}
			}
			return (false);
		}
	}

	public class RunbookStatusHistory : AgentInfoBase
	{
		/// <summary>
		/// RunbookStatusUpdates starts null until assigned.
		/// </summary>
		private System.Collections.Generic.List<RunbookStatusUpdate> _runbookStatusUpdates;

		public System.Collections.Generic.List<RunbookStatusUpdate>  RunbookStatusUpdates
		{	
			get
			{
				return _runbookStatusUpdates;
			}
			set
			{
				_runbookStatusUpdates = value;
			}
		}
	}
}
