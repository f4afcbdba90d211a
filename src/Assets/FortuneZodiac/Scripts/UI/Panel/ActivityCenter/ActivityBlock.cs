/*
 * Sizes this layout element to the preferred size of the Image on its parent's second child.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivityBlock : MonoBehaviour
{
    void Awake ()
    {
       var self = GetComponent<LayoutElement>();
        var image = transform.parent.GetChild(1).GetComponent<Image>();
        self.preferredHeight = image.preferredHeight;
        self.preferredWidth = image.preferredWidth;
        
    }
}
