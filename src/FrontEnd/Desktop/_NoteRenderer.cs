/*
 * Displays and edits "_Note" nodes. The compact card shows up to 1000 characters of the note's
 * plain text and its links. Preview and full view show an editable title above a NoteEditor.
 * NoteEditor saves after every edit and uses a counter so a slower, older save cannot overwrite a
 * newer one. Every write first reloads the node so the title, HTML and icon it does not change are
 * sent with their latest values. NewNote creates a note and opens it.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;
using Tesserae;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using static Mosaik.Schema.NodeExtensions;
using static Mosaik.Helpers.Labels;
using static Mosaik.UI;
using H5;
using static Mosaik.FrontEnd.Components.AsLabels;
using static Tesserae.IContainerExtensions;
using static Tesserae.UnitSizeExtensions;
using Mosaik.API;
using Mosaik.Schema;
using Mosaik.Helpers;
using static H5.Core.dom;
using static H5.Core.es5;
using UID;
using TNT;

namespace Mosaik.FrontEnd.Desktop
{
	public class _NoteRenderer : INodeRenderer, INodeStyle
	{
		public string NodeType { get => "_Note"; }
		public string DisplayName { get => "Note"; }
		public string LabelField { get => _labelFieldStatic; }
		public static string _labelFieldStatic { get => "Title"; }
		public string Color => "var(--tss-secondary-foreground-color)";
		public string Icon { get => "note"; }

		public CardContent CompactView(Node node)
		{
			// The HTML is parsed in a separate document, not the live page, only to read its text.
			var inertDocument = document.implementation.createHTMLDocument("");
			var html = inertDocument.createElement("DIV");
			// Turning line breaks into a non-breaking space plus a space keeps words on separate
			// lines from running together in textContent. Only the exact "<br>" spelling is
			// replaced.
			html.innerHTML = node.GetString("HTML").Replace("\n", "&nbsp; ").Replace("<br>", "&nbsp; ");
			var text = html.textContent;
			if (text.Length > 1000)
			{
				text = text.Substring(0, 1000);
			}
			return CardContent(
				Header(this, node),
				VStack().WS().PL(56)
				.Children(
					TextBlock(text).BreakSpaces().WS().MaxHeight(100.px()),
					_FileEntryRenderer.PreventClickOnFooterTriggeringCardClick(
						NeighborsLinks(node.UID, "", "_NoteOf")
					)
				)
			);
		}

		public async Task<CardContent> PreviewAsync(Node node, Parameters state)
		{
			return CardContent(
				Header(this, node, CreateEditableTitle(node)),
				CreateView(node).S()
			)
			.PreviewHeight(80.vh()).PreviewWidth(80.vw());
		}
		private IComponent CreateEditableTitle(Node node)
		{
			var title = node.Get(_labelFieldStatic);
			// A missing title, or one beginning with the node's UID, counts as a placeholder. It
			// is replaced with a timestamped title, which is also saved in the background.
			if (string.IsNullOrEmpty(title) || title.StartsWith((string)node.UID))
			{
				title = T.t((FormattableString)$"Note from {DateTime.Now:yyyy-MM-dd HH:mm}");
				Task.Run(async () =>
				{
					// Reloading the node sends the current HTML and icon rather than the copy
					// captured when the title was built.
					var latestNode = await Nodes.GetAsync(node.UID);
					// Each write in this file calls this directly before Notes.UpdateAsync for the
					// same node.
					App.IgnoreUpdateOnce(node.UID);
					await Notes.UpdateAsync(node.UID, title, latestNode.GetString("HTML"), latestNode.GetString("Icon"));
				}).FireAndForget();
			}
			return EditableLabel(title).Class("note-title").SemiBold().H(60).OnSave((el, newTitle) =>
			{
				Task.Run(async () =>
				{
					var latestNode = await Nodes.GetAsync(node.UID);
					App.IgnoreUpdateOnce(node.UID);
					await Notes.UpdateAsync(node.UID, newTitle, latestNode.GetString("HTML"), latestNode.GetString("Icon"));
				}).FireAndForget();
				// Returning true accepts the new title at once, while the save continues without
				// being awaited.
				return true;
			});
		}
		public async Task<IComponent> ViewAsync(Node node, Parameters state)
		{
			return (await PreviewAsync(node, state)).Merge();
		}

		private IComponent CreateView(Node node)
		{
			return VStack().S()
			.Children(
				new NoteEditor(node).WS().H(10).Grow(1),
				NeighborsLinks(node.UID, "", "_NoteOf")
			);
		}

		public static async Task NewNote(UID.UID128 relatedToUID = null)
		{
			// When no UID comes back, an error toast is shown and no navigation happens.
			var newUID = await Mosaik.API.Notes.NewAsync(relatedToUID);
			if (UID128.IsNull(newUID))
			{
				Tesserae.UI.Toast().Error("Failed to create note");
				return;
			}
			Router.Navigate(DefaultRoutes.Node(newUID));
		}
	}

	public class NoteEditor : IComponent
	{
		private readonly SquireEditor _editor;
		private readonly Stack _container;
		private readonly Mosaik.Schema.Node _node;
		private int _counter = 0;

		public NoteEditor(Node node)
		{
			_node = node;
			_editor = new SquireEditor(true).TabIndex(5);
			_container = VStack().S()
			.Children(
				_editor.WS().H(10).Grow(1)
			);
			// Focus goes to the editor only when the note already has a title.
			if (!string.IsNullOrEmpty(node.Get(_NoteRenderer._labelFieldStatic)))
			{
				// Set focus in editor when mounted
				_container.Render().WhenMounted(() =>
				{
					_editor.Focus();
				});
			}
			var html = node.GetString("HTML");
			if (!string.IsNullOrEmpty(html))
			{
				_editor.HTML = html;
			}

			var changed = false;
			// Each change increments the counter and passes its own value to Save. That value is
			// at least 1, so it always takes the stale-check path.
			_editor.Changed += (e) =>
			{
				_counter++;
				changed = true;
				var counterCopy = _counter;
				Save(counterCopy).FireAndForget();
			};

			// The removal hook is attached once the editor is mounted. The notes list is refreshed
			// on removal only if the text was edited.
			_container.WhenMounted(() =>
			{
				_container.WhenRemoved(() =>
				{
					if (changed)
					{
						NotesView.Refresh();
					}
				});
			});
		}

		/// <summary>
		/// A counter of -1 saves unconditionally. A positive counter saves only if no newer edit
		/// has happened. For example, edits 1, 2 and 3 in quick succession: save 1 finishes
		/// sanitizing when _counter is 3 and stops, and only save 3 writes.
		/// </summary>
		private async Task Save(int currentCounter = -1)
		{
			var cleanedHTML = await DOMPurify.Sanitize(_editor.HTML);
			// This first check runs after the sanitize await, because more edits may arrive in the
			// meantime.
			if (currentCounter > 0 && currentCounter != _counter) return; // Old save attempt
			var latestNode = await Nodes.GetAsync(_node.UID);
			// The counter is checked again because another edit can arrive while the node is being
			// fetched.
			if (currentCounter < 0 || currentCounter == _counter)
			{
				App.IgnoreUpdateOnce(_node.UID);
				await Notes.UpdateAsync(
					_node.UID,
					latestNode.Get(_NoteRenderer._labelFieldStatic),
					cleanedHTML,
					latestNode.GetString("Icon")
				);
			}
		}

		public HTMLElement Render() => _container.Render();
	}
}
