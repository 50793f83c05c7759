/*
 * Provides small helpers for the chat view. An in-memory store keeps unsent draft text per chat.
 * Factories build the left-aligned buttons and section headers used for AI action lists. Text
 * builders wrap a passage in a fenced block inside a request to the assistant. The draft store is
 * static, so drafts are shared by every view instance for as long as the class lives, and they are
 * never written anywhere else.
 */
using System;
using System.Collections.Generic;
using H5;
using H5.Core;
using static H5.Core.dom;
using TNT;
using Tesserae;
using UID;
using Mosaik.Schema;

#pragma warning disable CA1416

using static Tesserae.UI;
using Mosaik.Helpers;

namespace Mosaik.Components
{
    public partial class ChatAIView
    {
        /// <summary>
        /// Author UID of assistant messages. RenderMessage compares each message's Author with it
        /// to pick the assistant avatar, markdown rendering and reference buttons.
        /// </summary>
        public static readonly UID128 AssistantAuthor = new UID128("ZnXduz9XkWz1qjFAwk8voJ");

        /// <summary>
        /// Drafts are keyed by the chat UID's string form. A null UID maps to the shared key
        /// "empty", so every draft typed while no chat UID is given shares one slot. Set
        /// overwrites, Clear removes, and TryGet returns false when nothing was stored.
        /// </summary>
        static class ChatAIDraftMsgStorage
        {
            // key: chat uid / value: the text
            static readonly Dictionary<string, string> _storage = new Dictionary<string, string>();

            public static bool TryGet(UID128 activeChatUID, out string draftMsg)
                => _storage.TryGetValue(activeChatUID != null ? (string)activeChatUID : "empty", out draftMsg);
            public static void Clear(UID128 activeChatUID) => _storage.Remove(activeChatUID != null ? (string)activeChatUID : "empty");
            public static void Set(UID128 activeChatUID, string senderText) => _storage[activeChatUID != null ? (string)activeChatUID : "empty"] = senderText;
        }

        /// <summary>
        /// Makes a full-width, left-aligned button with an icon. The click handler prevents the
        /// default browser action and passes the clicked button itself to the action, so the caller
        /// can act on it.
        /// </summary>
        internal static Button AIActionButton(UIcons icon, String name, Action<Button> action)
        {
            return
            Button(name)
                .SetIcon(icon)
                .WS()
                .TextLeft()
                .OnClick(
                    (Button b, MouseEvent _) => action(b),
                    preventDefault: true)
                .Class("ai-action")
                ;
        }

        /// <summary>
        /// Works like AIActionButton, but the label is replaced by the language's flag-and-name
        /// component from Languages.
        /// </summary>
        internal static Button AIActionButtonLanguage(Language language, Action<Button> action)
        {
            return
            Button("")
                .ReplaceContent(Languages.GetFlagAndLabelComponent(language))
                .WS()
                .TextLeft()
                .OnClick(
                    (Button b, MouseEvent _) => action(b),
                    preventDefault: true)
                .Class("ai-action")
                ;
        }

        /// <summary>
        /// Small, semibold, secondary-colored header text that separates groups of action buttons.
        /// </summary>
        internal static IComponent AISectionHeader(String name)
        {
            return
            TextBlock(name)
                .SemiBold()
                .Tiny()
                .WS()
                .TextLeft()
                .Secondary()
                .Class("ai-action-separator")
                ;
        }

        internal static class ActionPrompts
        {
            public const string Quotes = "```";

            /// <summary>
            /// Puts the text between fence lines: "hi" becomes three backticks, a newline, hi, a
            /// newline, then three backticks. This keeps the passage apart from the instructions
            /// around it.
            /// </summary>
            public static string Quote(string text) => $"{Quotes}\n{text}\n{Quotes}";
            public static string ImproveWriting(string text) => $"Can you please improve the writing of the following text:\n\n{Quote(text)}\n\nPlease answer with the improved text and nothing more.";
            public static string FixSpelling(string text) => $"Can you please fix any spelling and gramar mistakes of the following text:\n\n{Quote(text)}\n\nPlease answer with the corrected text and nothing more.";
            public static string MakeShorter(string text) => $"Can you make the following text shorter:\n\n{Quote(text)}\n\nPlease answer with the shortened text and nothing more.";
            public static string MakeLonger(string text) => $"Can you make the following text more detailed and complex:\n\n{Quote(text)}\n\nPlease answer with the detailed text and nothing more.";
            public static string ChangeTone(string text, string tone) => $"I need you to rewrite the following text in a new tone:\n\n{Quote(text)}\n\nPlease change the tone to {tone}. Please answer with the longer text and nothing more.";
            public static string SimplifyLanguage(string text) => $"I need you to simplify the language of the following text:\n\n{Quote(text)}\n\nPlease answer with the simplified text and nothing more.";
            public static string Paraphrase(string text) => $"I need you to rewrite the following text:\n\n{Quote(text)}\n\nPlease answer with the simplified text and nothing more.";
            public static string ContinueWriting(string text) => $"I need you to continue writing the following text:\n\n{Quote(text)}\n\nPlease answer with the continuation and nothing more.";
            public static string Sumarize(string text) => $"I need you to sumarize the following text:\n\n{Quote(text)}\n\nPlease answer with the summary and nothing more.";
            public static string ListKeyPoints(string text) => $"I need you to list the key points of the following text:\n\n{Quote(text)}\n\nPlease answer with the list of key points and nothing more.";
            public static string Explain(string text) => $"I need you to explain me the following text:\n\n{Quote(text)}\n\nPlease answer with an explanation and nothing more.";
            public static string Translate(string text, Language language)
            {
                // With no text, the request only names the target language for the text below it;
                // otherwise the text is quoted first. The language name is the enum name
                // lowercased, with underscores turned into spaces, so a name like Old_Norse reads
                // "old norse".
                if (string.IsNullOrEmpty(text))
                {
                    return $"I need you to translate the text below to {language.ToString().ToLower().Replace("_", " ")}. Please answer only with the translation and nothing more.";
                }
                else
                {
                    return $"I need you to translate the following text:\n\n{Quote(text)}\n\nPlease answer only with the translation in {language.ToString().ToLower().Replace("_", " ")} and nothing more.";
                }
            }
        }
    }
}
