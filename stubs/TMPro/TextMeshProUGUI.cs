// Stand-in for TMPro.TMP_Text and TextMeshProUGUI (TextMesh Pro plug-in): keep the text, draw nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
