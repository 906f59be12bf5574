/*
 * Holds inspector-assigned references to a button, its display image and its text, exposed
 * read-only together with the RectTransform that RequireComponent guarantees.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Button5L : MonoBehaviour
{
  [Tooltip("The button.")]
  public Button m_Button;
  [Tooltip("Button display image.")]
  public Image m_Image;
  [Tooltip("Display text.")]
  public Text m_Text;

  public RectTransform RectTransform { get { return GetComponent<RectTransform>(); } }
  public Button Button { get { return m_Button; } }
  public Image Image { get { return m_Image; } }
  public Text Text { get { return m_Text; } }
}
