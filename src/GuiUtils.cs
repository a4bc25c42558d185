/*
 * Helpers that make a 1x1 solid texture, draw a progress bar by recoloring the first row of a
 * texture, and rasterize a line into a texture pixel by pixel.
 */
using UnityEngine;

public static class GuiUtils
{
    public static Texture2D GenerateSolidColorTexture(Color col)
    {
        var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.SetPixel(0, 0, col);
        tex.Apply();
        return tex;
    }

    public static void DrawProgressBar(Rect rect, Texture2D tex, float frac01)
    {
        var count = tex.width;
        for (var i = 0; i < count; i++)
        {
            var frac = ((float) i) / count;
            Color col;

            // Column i is lit while i/width is below frac01. Example: width 10 and frac01 0.35
            // light columns 0 to 3.
            if (frac >= frac01)
            {
                col = new Color(0f,0f,0f,0.2f);
            }
            else
            {                
                col = new Color(1f,1f,1f,0.6f);
            }
            tex.SetPixel(i, 0, col);
        }

        tex.Apply();
        GUI.DrawTexture(rect, tex);
    }

    public static void DrawLine(Texture2D tex, int x1, int y1, int x2, int y2, Color col)
    {
        var dx = (float) (x2 - x1);
        var dy = (float) (y2 - y1);

        float stepCnt;
        var dxAbs = MathUtils.Abs(dx);
        var dyAbs = MathUtils.Abs(dy);
        // The longer axis sets the step count, so each step moves at most one pixel on either
        // axis. Example: (0,0) to (4,2) takes 4 steps with dy 0.5 and plots (0,0), (1,0), (2,1),
        // (3,1), (4,2).
        if (dxAbs >= dyAbs)
        {
            stepCnt = dxAbs;
        }
        else
        {
            stepCnt = dyAbs;
        }

        dx /= stepCnt;
        dy /= stepCnt;

        var x = (float)x1;
        var y = (float)y1;
        var i = 0;
        // The loop includes both endpoints. This method does not call Apply, so the caller must
        // apply the texture before the pixels show.
        while (i <= stepCnt)
        {
            tex.SetPixel((int)x, (int)y, col);
            x += dx;
            y += dy;
            i++;
        }
    }
}
