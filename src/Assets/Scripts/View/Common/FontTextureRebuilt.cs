/*
 * Sets a flag whenever any font texture is rebuilt and, at most once per frame in LateUpdate,
 * tells every Text in the scene to refresh its glyphs.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontTextureRebuilt : MonoBehaviour {
	private bool isDirty;

	private void Awake() {
		Font.textureRebuilt += OnTextureRebuilt;
	}

	private void OnTextureRebuilt(Font font) {
		isDirty = true;
	}

	private void LateUpdate() {
		if (isDirty) {
			isDirty = false;
			var texts = FindObjectsOfType<Text>();
			foreach (var text in texts)
				text.FontTextureChanged();
		}
	}

	private void OnDestroy() {
		Font.textureRebuilt -= OnTextureRebuilt;
	}
}
