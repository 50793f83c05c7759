/*
 * Acts as a settings separator labelled by a language: its name joins the language code with an
 * optional extra text, and it renders as a horizontal separator showing that language's flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Settings
{
  public class LanguageSeparatorSettings : ISettingsSeparator
  {
    private readonly Language _language;

    public LanguageSeparatorSettings(Language language, string extraName = "")
    {
      // With the default empty extraName the name still ends with the joining space.
      Name = Languages.EnumToCode(language) + " " + extraName;
      _language = language;
    }

    public string Path { get => throw new NotImplementedException(); }
    public string Name { get; set; }
    public string Title { get => Name; }
    public string Description { get => throw new NotImplementedException(); }
    public UIcons Icon { get => throw new NotImplementedException(); }
    public string Color { get => throw new NotImplementedException(); }

    public IComponent AsComponent() => UI.HorizontalSeparator(UI.Raw(_language.GetFlag()));
    public Task<IComponent> CreateView(string path, List<ISettingsPage> visibleSettings) => throw new NotImplementedException();
  }
}
