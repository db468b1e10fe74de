using System;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.obdenix.com/locale", "Obdenix.Localization")]

namespace Obdenix.Localization
{
    /// <summary>
    /// XAML markup extension that shows the text of a resource key and follows
    /// <see cref="LocalizationManager.UpdateValues"/>: {locale:LocalizationExtension _General_OK}.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocalizationExtension : MarkupExtension
    {
        public LocalizationExtension()
        {
        }

        public LocalizationExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// True (the default): text that is no resource key is shown as it stands. False: only the
        /// resource's text is shown, and nothing for an unknown key.
        /// </summary>
        public bool RecognizingString { get; set; } = true;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Inside a template the target is not the final object yet: WPF calls again per instance.
            if (target?.TargetObject?.GetType().FullName == "System.Windows.SharedDp")
            {
                return this;
            }

            if (target?.TargetObject is DependencyObject dependencyObject && target.TargetProperty is DependencyProperty dependencyProperty)
            {
                var value = new ExtensionLocalizedValue(new LocalizedDependencyProperty(dependencyObject, dependencyProperty), this);
                LocalizationManager.AddLocalizedValue(value);
                return value.GetValue();
            }

            return GetText();
        }

        internal object GetText()
        {
            var text = ResourcesHelper.GetValue(Key);
            return text ?? (RecognizingString ? Key : null);
        }

        private sealed class ExtensionLocalizedValue : LocalizedValue
        {
            private readonly LocalizationExtension _extension;

            public ExtensionLocalizedValue(LocalizedProperty property, LocalizationExtension extension)
                : base(property)
            {
                _extension = extension;
            }

            public object GetValue() => GetLocalizedValue();

            protected override object GetLocalizedValue() => _extension.GetText();
        }
    }

    /// <summary>
    /// The same markup extension under the name some views use: {l:PbResource Key=...} or ResourceKey=....
    /// </summary>
    public class PbResourceExtension : LocalizationExtension
    {
        public string ResourceKey
        {
            get => Key;
            set => Key = value;
        }
    }
}
