/*
 * Exposes the color and draw order of the SpriteRenderer on the same object through two
 * properties; Awake logs an error when no renderer is found.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("You need to SpriteRenderer for Block");
        }
    }
    public Color color
    {
        get { return spriteRenderer.color; }
        set { spriteRenderer.color = value; }
    }

    public int sortingOrder
    {
        get { return spriteRenderer.sortingOrder; }
        set { spriteRenderer.sortingOrder = value; }
    }
}
