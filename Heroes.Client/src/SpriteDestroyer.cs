/*
 * Owns a texture and a sprite and destroys both when the component is destroyed or when Init gives
 * it new ones.
 */
using UnityEngine;

public class SpriteDestroyer : MonoBehaviour
{
    Texture _texture;
    Sprite _sprite;

    public void Init(Texture texture, Sprite sprite)
    {
        OnDestroy();
        _texture = texture;
        _sprite = sprite;
    }

    void OnDestroy()
    {
        Utils.Destroy(_sprite);
        Utils.Destroy(_texture);
    }
}
