/*
 * Rewrites an HTML preview so it reads on a dark theme. MakeDark first makes sure the markup has a
 * head element, then gives bare bgcolor values a leading '#' and inverts the luminosity of every
 * hex and rgb() color. It then swaps inline black and white text colors and injects a style block
 * that forces transparent backgrounds and the theme's foreground color. The step order matters:
 * the bgcolor pass must run before the hex pass, and the head element must exist before the style
 * is injected. FadedColor and TextColor pick the light or dark constant from the current theme.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mosaik.Components;
using Tesserae;

namespace Mosaik.Helpers;

public static class ThemeHelper
{
	private static Regex RE_HexColor = new Regex(@"#(?>[0-9a-fA-F]{3}){1,2}");
	private static Regex RE_RGBColor = new Regex(@"rgb\s*\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*\)", RegexOptions.IgnoreCase);
	/// <summary>
	/// Matches only the prefix bgcolor=" when a 3- or 6-digit hex value and a closing quote follow,
	/// so bgcolor="ffffff" can become bgcolor="#ffffff" while the value itself stays in place.
	/// </summary>
	private static Regex RE_BGColor = new Regex(@"bgcolor\s*=\s*""(?=(?:[0-9a-f]{3}){1,2}"")", RegexOptions.IgnoreCase);
	private static Regex RE_HtmlTag = new Regex(@"<html[^>]*>");
	public static readonly string LightFadedColor = "#333333";
	public static readonly string DarkFadedColor = "#DBDBDB";
	public static readonly string LightTextColor = "#000000";
	public static readonly string DarkTextColor = "#FFFFFF";

	public static string MakeDark(string htmlPreview)
	{
		if (String.IsNullOrWhiteSpace(htmlPreview)) return "";

		// Only the exact uppercase form is normalized; the check below and the style injection
		// look for the literal lowercase "<head>".
		htmlPreview = htmlPreview.Replace("<HEAD>", "<head>");
		if (!htmlPreview.Contains("<head>"))
		{
			if (htmlPreview.Contains("<html"))
			{
				// The count of 1 inserts an empty head right after the first <html ...> tag only.
				htmlPreview = RE_HtmlTag.Replace(htmlPreview, "$0<head></head>", 1);
			}
			else if (htmlPreview.Contains("<div>") || htmlPreview.Contains("<span>") || htmlPreview.Contains("<p>") || htmlPreview.Contains("<pre>"))
			{
				htmlPreview = "<html><head></head><body>" + htmlPreview + "</body></html>";
			}
			else
			{
				var span = UI.SPAN();
				// Setting textContent and reading outerHTML lets the DOM escape plain text, so
				// characters like < show up as text rather than markup.
				span.textContent = htmlPreview;
				htmlPreview = "<html><head></head><body>" + span.outerHTML + "</body></html>";
			}
		}

		// Cache shared by both color passes, keyed by the lowercased match text, so #FFF and #fff
		// are converted once.
		var dict = new Dictionary<string, string>();
		// Runs before the hex pass so the newly prefixed bgcolor values are picked up and inverted
		// too.
		htmlPreview = RE_BGColor.Replace(htmlPreview, match => match.Value.Replace("\"", "\"#"));
		htmlPreview = RE_HexColor.Replace(htmlPreview, match =>
		{
			var key = match.Value.ToLower();
			if (dict.TryGetValue(key, out var val)) return val;

			try
			{
				var parsed = Color.FromString(match.Value);
				var parsedHSL = (HSLColor)parsed;
				// Inverts lightness on a 0–255 scale: a luminosity of 40 becomes 215, so dark
				// colors turn light and vice versa.
				parsedHSL.Luminosity = 255 - parsedHSL.Luminosity;

				var ret = parsedHSL.ToHex();
				dict[key] = ret;
				return ret;
			}
			catch
			{
				// Colors that fail to parse are left unchanged and not cached, so each occurrence
				// is tried again.
				return match.Value;
			}
		});
		htmlPreview = RE_RGBColor.Replace(htmlPreview, match =>
		{
			var key = match.Value.ToLower();
			if (dict.TryGetValue(key, out var val)) return val;

			var r = match.Groups[1].Value;
			var g = match.Groups[2].Value;
			var b = match.Groups[3].Value;

			try
			{
				// Byte.Parse throws above 255, so rgb(300,0,0) lands in the catch and stays
				// unchanged.
				var parsed = Color.FromArgb(Byte.Parse(r), Byte.Parse(g), Byte.Parse(b));
				var parsedHSL = (HSLColor)parsed;
				parsedHSL.Luminosity = 255 - parsedHSL.Luminosity;

				var ret = parsedHSL.ToHex();
				dict[key] = ret;
				return ret;
			}
			catch
			{
				return match.Value;
			}
		});

		// Only the exact spacing "color:black" matches; because the replacement writes a hex
		// value, the second Replace cannot undo the first.
		htmlPreview = htmlPreview.Replace("color:black", $"color:{DarkTextColor}")
			.Replace("color:white", $"color:{LightTextColor}");

		var colorText = Color.EvalVar("var(--tss-default-foreground-color)");
		// Every "<head>" receives the style block, which is why the head is guaranteed above.
		htmlPreview = htmlPreview.Replace("<head>", "<head><style>body, div, ol, ul, li, p, span, h1, h2, h3, h4, h5, h6, blockquote, pre {background: transparent !important; color: " + colorText + " !important;} a:-webkit-any-link { color: #1362D4 !important; } </style>");

		return htmlPreview;
	}

	public static string FadedColor => UI.Theme.IsDark ? DarkFadedColor : LightFadedColor;

	public static string TextColor => UI.Theme.IsDark ? DarkTextColor : LightTextColor;
}
