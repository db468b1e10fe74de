/*
 * Bearer header authentication whose header value comes from running Token through
 * ScriptHelper.EvalText on each read, with a script identifier fixed per instance.
 */
using System;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
	public class WebAuthBearer : HeaderBasedWebAuth
	{
		[JsonConverter(typeof(PasswordJsonConverter))]
		public string Token { get; set; }

		private readonly string _scriptId;

		public override string Parameter
		{
			get
			{
				return ScriptHelper.EvalText(_scriptId, Token, true);
			}
			set => Token = value;
		}

		public WebAuthBearer()
		{
			Scheme = "Bearer";
			_scriptId = Guid.NewGuid().ToString().Replace("-", string.Empty);
		}
	}
}
