/*
 * Lets the user pick an AI assistant template for a chat, and swaps the picker for a read-only
 * "Chatting with" label once the chat has messages. ReloadOptions chooses the assistant to
 * preselect, registers an async item loader on the dropdown and starts loading it. Each load
 * fetches the assistant list, subscribes to the message list to switch between picker and label,
 * and builds the items. Picking an item updates DisableAISearch. When a chat exists, it also asks
 * ChatAI to change the chat's assistant, then reloads the items so the selection follows the
 * result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.Schema;
using Mosaik.Helpers;
using Tesserae;
using UID;
using static System.Linq.Enumerable;
using static Mosaik.Components.Data.AIAssistantSettings;
using HTMLElement = H5.Core.dom.HTMLElement;

namespace Mosaik.Components
{
	public class SelectAIAssistantTemplateDropdown : IComponent
	{
		/// <summary>
		/// Passed in - the current UID. Could be null. 
		/// </summary>
		private readonly Func<UID128> _currentChatUID;

		private readonly AIAssistantTemplate _currentAIAssistantTemplate;

		private readonly ObservableList<ChatAI_Message> _messagesList;

		private readonly Stack _content = UI.HStack().Class("chat-box-assistant-dropdown");
		private readonly Dropdown _dropdownAIAssistantTemplate = UI.Dropdown().MaxWidth(200.px());
		/// <summary>
		/// Set from HasKnowledgeSources on every selection and exposed read-only through
		/// DisableAISearch.
		/// </summary>
		private SettableObservable<bool> _disableAISearch = new(false);

		public SelectAIAssistantTemplateDropdown(AIAssistantTemplate initialAiAssistantTemplate,
			Func<UID128> currentChatUID, ObservableList<ChatAI_Message> messagesList)
		{
			_currentChatUID = currentChatUID;
			_currentAIAssistantTemplate = initialAiAssistantTemplate;
			_messagesList = messagesList;
		}


		public Tesserae.IObservable<bool> DisableAISearch => _disableAISearch;


		public void ReloadOptions()
		{
			// Fallback order: the constructor template, then the interface settings' selection,
			// then a template carrying only DefaultAIAssistantUID. For example, with no
			// constructor template and no settings, the item whose UID equals the default UID is
			// preselected.
			AIAssistantTemplate? assistantForThisChat =
				_currentAIAssistantTemplate ?? App.InterfaceSettings?.SelectedAIAssistantTemplate ??
				new AIAssistantTemplate
				{
					UID = DefaultAIAssistantUID
				};
			_dropdownAIAssistantTemplate.Items(async () =>
				await AiAssistantDropdownItems(assistantForThisChat, updatedChat =>
				{
					assistantForThisChat = updatedChat;
				})
			);
			// Loading is started but not awaited, so ReloadOptions returns before the items
			// arrive.
			_dropdownAIAssistantTemplate.LoadItemsAsync().FireAndForget();
		}

		private async Task<Dropdown.Item[]> AiAssistantDropdownItems(AIAssistantTemplate assistantForThisChat,
			Action<AIAssistantTemplate> update)
		{
			AIAssistantTemplate[] assistants = await ChatAI.ListAssistants();

			// With any messages, the content shows the dropdown's selected assistant, or else the
			// constructor template, with a fallback icon and the name "AI Assistant". With no
			// messages, it shows the dropdown itself.
			_messagesList.Observe(l =>
			{
				if (l.Any())
				{
					AIAssistantTemplate? shownAssistant = _dropdownAIAssistantTemplate.SelectedItems
						.Select(i => (AIAssistantTemplate)i.Data).FirstOrDefault() ?? _currentAIAssistantTemplate;
					_content.Clear();
					_content.Add(UI.HStack().AlignItemsCenter().Children(
						UI.TextBlock("Chatting with ").Secondary().PL(6),
						UI.Raw().W(8),
						UI.Image(shownAssistant?.Image ?? "./assets/img/icons/ai.svg").H(24).W(24)
							.Contain().Circle(),
						UI.Raw().W(6),
						UI.TextBlock(shownAssistant?.Name ?? "AI Assistant")
					));
				}
				else
				{
					_content.Clear();
					_content.Add(_dropdownAIAssistantTemplate);
				}
			});

			// SetData keeps each template on its item, which the selection handler and
			// GetSelectedAIAssistantTemplate read back. The item is marked selected when its UID
			// matches the assistant passed in.
			Dropdown.Item[] items = assistants.Map(a =>
				UI.DropdownItem(
						UI.HStack().AlignItemsCenter().Children(
							UI.Image(a.Image ?? "./assets/img/icons/ai.svg",
								null).H(24).W(24).Contain().PR(8),
							UI.TextBlock(a.Name ?? "AI Assistant")
						), null).SetData(a).SelectedIf(a.UID.Equals(assistantForThisChat.UID))
					.OnSelected(i =>
					{
						AIAssistantTemplate? selectedAssistant = i.Data;
						_disableAISearch.Value = selectedAssistant.HasKnowledgeSources;
						// Without a chat, the choice stays local in the dropdown and is read later
						// through GetSelectedAIAssistantTemplate.
						if (_currentChatUID() is not null)
						{
							Task.Run(async () =>
							{
								try
								{
									// The server change runs first. Only after it succeeds are the
									// callback and the item list updated to the new assistant.
									await ChatAI.ChangeChatAssistant(_currentChatUID(), selectedAssistant?.UID);
									update(selectedAssistant);
									_dropdownAIAssistantTemplate.Items(async () =>
										await AiAssistantDropdownItems(selectedAssistant, update)
									);
									await _dropdownAIAssistantTemplate.LoadItemsAsync();
								}
								catch (Exception ex)
								{
									// On failure, the items are rebuilt around the assistant this
									// list was built with, which restores the previous selection.
									UI.Toast().Error(ex.Message);
									_dropdownAIAssistantTemplate.Items(async () =>
										await AiAssistantDropdownItems(assistantForThisChat, update)
									);
									await _dropdownAIAssistantTemplate.LoadItemsAsync();
								}
							}).FireAndForget();
						}
					}));

			return items;
		}


		public HTMLElement Render()
		{
			return _content.Render();
		}


		public UID128 GetSelectedAIAssistantTemplate()
		{
			// Returns the UID of the first selected item, or null when nothing is selected.
			return _dropdownAIAssistantTemplate
				.SelectedItems
				.Select(i => (AIAssistantTemplate)i.Data)
				.TryGetFirst(out AIAssistantTemplate? val)
				? val.UID
				: null;
		}
	}
}
