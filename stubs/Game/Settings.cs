// Stand-in for the game's settings dialog: on Awake it builds its row of tab buttons and a page
// holding one of each of the game's controls, the parts the hub's window takes as templates.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    private void Awake()
    {
        TMP_FontAsset heading = new TMP_FontAsset { name = "Heading" }, body = new TMP_FontAsset { name = "Body" };
        RectTransform tabs = Rect("Tabs", transform);
        foreach (string tab in new[] { "Gameplay", "Controls", "Graphics", "Audio" })
        {
            Button button = Rect(tab, tabs).gameObject.AddComponent<Button>();
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Label(button.transform, tab, heading);
        }
        RectTransform page = Rect("Page", transform);
        Rect("Toggle", page).gameObject.AddComponent<Toggle>();
        Rect("Slider", page).gameObject.AddComponent<Slider>();
        TMP_Dropdown drop = Rect("Dropdown", page).gameObject.AddComponent<TMP_Dropdown>();
        drop.captionText = Label(drop.transform, "", body);
        drop.template = Rect("Template", drop.transform);
        drop.itemText = Label(drop.template, "", body);
        TMP_InputField input = Rect("InputField", page).gameObject.AddComponent<TMP_InputField>();
        input.textComponent = Label(input.transform, "", body);
        input.placeholder = Label(input.transform, "", body);
    }

    private static RectTransform Rect(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    private static TMP_Text Label(Transform parent, string text, TMP_FontAsset font)
    {
        TMP_Text label = Rect("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.font = font;
        return label;
    }
}
