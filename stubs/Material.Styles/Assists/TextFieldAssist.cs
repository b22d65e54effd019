// Material.Styles stand-in: a small local replacement for the Material theme library the client names
// (not obtainable here). TextFieldAssist.Label: a text field's label; without the Material templates it is
// shown as the field's placeholder text when the field has none.
using Avalonia;
using Avalonia.Controls;

namespace Material.Styles.Assists;

public static class TextFieldAssist
{
    public static readonly AttachedProperty<string> LabelProperty =
        AvaloniaProperty.RegisterAttached<TextBox, string>("Label", typeof(TextFieldAssist), string.Empty);

    static TextFieldAssist()
    {
        LabelProperty.Changed.AddClassHandler<TextBox>((box, e) =>
        {
            if (string.IsNullOrEmpty(box.PlaceholderText))
                box.PlaceholderText = e.NewValue as string;
        });
    }

    public static string GetLabel(TextBox element) => element.GetValue(LabelProperty);

    public static void SetLabel(TextBox element, string value) => element.SetValue(LabelProperty, value);
}
