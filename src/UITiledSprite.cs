/*
 * Makes NGUI draw this sliced sprite as tiled instead of stretched.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UITiledSprite : UISlicedSprite
{
    public override UISprite.Type type
    {
        get
        {
            return Type.Tiled;
        }
    }
}
