/*
 * Gives view models change notification with derived properties: a property marked with
 * PropertySourceAttribute is re-announced whenever one of its named source properties raises
 * PropertyChanged. BindableBase raises the events, and BaseViewModel's constructor wires the
 * dependencies once per instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;

namespace VAP_GUI.BaseViewModel
{

    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and raises without comparing, so an unchanged value still notifies bindings and
        /// dependents; the calling member's name is the default property name.
        /// </summary>
        protected void Set<T>(ref T target, T value, [CallerMemberName] string propertyName = "") 
        {
            target = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "") 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class BaseViewModel : BindableBase
    {
        public BaseViewModel()
        {
            var properties = new Dictionary<string, HashSet<string>>();

            // Only properties declared on the runtime type itself are scanned, not inherited ones;
            // the map goes from a source name to its set of dependents, so a repeated source
            // collapses.
            foreach (var property in GetType().GetTypeInfo().DeclaredProperties) {
                var attribute = property.GetCustomAttribute<PropertySourceAttribute>();
                if (attribute is null) continue;

                foreach (string src in attribute.Sources) {
                    if (!properties.ContainsKey(src)) {
                        properties[src] = new HashSet<string>();
                    }

                    properties[src].Add(property.Name);
                }
            }

            // Dependents' own raises pass through this handler as well, so a chain such as A to B
            // to C propagates.
            PropertyChanged += (sender, e) => {
                if (properties.ContainsKey(e.PropertyName)) {
                    foreach (string property in properties[e.PropertyName]) {
                        RaisePropertyChanged(property);
                    }
                }
            };
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertySourceAttribute : Attribute
    {
        public IEnumerable<string> Sources { get; private set; }

        public PropertySourceAttribute(params string[] sources)
        {
            Sources = sources;
        }
    }
}
