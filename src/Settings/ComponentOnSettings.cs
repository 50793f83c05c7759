/*
 * Wraps an already-built component so it can sit in a settings list as a separator; the name given
 * at construction also serves as the title.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Settings
{
  public class ComponentOnSettings : ISettingsSeparator
  {
    private readonly IComponent _component;

    public ComponentOnSettings(IComponent component, string name)
    {
      Name = name;
      _component = component;
    }

    public string Path { get => throw new NotImplementedException(); }
    public string Name { get; set; }
    public string Title { get => Name; }
    public string Description { get => throw new NotImplementedException(); }
    public UIcons Icon { get => throw new NotImplementedException(); }
    public string Color { get => throw new NotImplementedException(); }
    public Task<IComponent> CreateView(string path, List<ISettingsPage> visibleSettings) => throw new NotImplementedException();
    /// <summary>
    /// Returns the same component instance passed to the constructor on every call, so it is never
    /// rebuilt.
    /// </summary>
    public IComponent AsComponent() => _component;
  }
}
