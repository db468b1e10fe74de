/*
 * Exposes a MailMessageContext to scripts as four read-only string properties. Each property gives
 * an empty string when the context or the field is null. The constructor fills the member cache
 * unless the base reports cached members are in use.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
	public class MailMessageUserData : ComplexElementUserData<MailMessageContext>
	{
		[MoonSharpVisible(true)]
		public string Timestamp => base.Value?.Timestamp ?? string.Empty;

		[MoonSharpVisible(true)]
		public string From => base.Value?.From ?? string.Empty;

		[MoonSharpVisible(true)]
		public string Subject => base.Value?.Subject ?? string.Empty;

		[MoonSharpVisible(true)]
		public string Body => base.Value?.Body ?? string.Empty;

		public MailMessageUserData(MailMessageContext value)
			: base(value)
		{
			if (!base.CachedMembersUsed)
			{
				UpdateMemberCache();
			}
		}

		protected override string GetCacheKey()
		{
			// Every instance of this type yields the same key.
			return GetType().Name ?? "";
		}
	}
}
