// A stand-in for the browser renderer of boards, which is not in the repository and is not rebuilt. /view/{boardId} answers
// a plain page: the board's title, its active screen and its values, the runtime bar, log and debug panels the HUB names,
// and a few lines of script that open the board's WebSocket and show its messages; /styles.css styles it.

using System.Net;
using System.Text;
using System.Text.Json;
using Obdenix.Runtime.Web.Core;

namespace Obdenix.Runtime.Web;

public static class BoardPage
{
	public const string Styles = "body{font-family:sans-serif;margin:1rem}#runtimeBar{font-weight:bold;margin-bottom:1rem}td{padding:0 1rem 0 0}#logPanel{font-family:monospace;white-space:pre-wrap}";

	public static string Render(PbmxPackage package, BoardRuntime runtime)
	{
		var values = new StringBuilder();
		foreach (var snapshot in runtime.CreateSnapshots().Select(s => JsonSerializer.SerializeToElement(s)).OrderBy(s => s.GetProperty("name").GetString()))
		{
			var value = snapshot.GetProperty("kind").GetString() == "list" ? snapshot.GetProperty("rows").GetArrayLength() + " rows" : snapshot.GetProperty("value").GetString();
			values.Append("<tr><td>").Append(WebUtility.HtmlEncode(snapshot.GetProperty("name").GetString())).Append("</td><td>").Append(WebUtility.HtmlEncode(value)).Append("</td></tr>\n");
		}

		return $$"""
			<!doctype html>
			<!-- A stand-in page for the board: the browser renderer of boards is not in the repository. -->
			<html>
			<head>
			<meta charset="utf-8">
			<title>{{WebUtility.HtmlEncode(package.Title)}}</title>
			<link rel="stylesheet" href="/styles.css">
			</head>
			<body>
			<div id="runtimeBar">{{WebUtility.HtmlEncode(package.Title)}}: <span id="screen">{{WebUtility.HtmlEncode(runtime.ScreenState.ActiveScreenTitle)}}</span></div>
			<table id="values">
			{{values}}</table>
			<div id="debugPanel"></div>
			<div id="logPanel"></div>
			<script>
			var socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/ws/boards/' + location.pathname.split('/')[2]);
			socket.onmessage = function (message) { document.getElementById('logPanel').textContent += message.data + '\n'; };
			</script>
			</body>
			</html>
			""";
	}
}
