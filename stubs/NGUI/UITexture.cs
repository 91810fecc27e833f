// Stand-in for NGUI's UITexture: a widget that shows a whole texture (its mainTexture and material, from UIWidget).
public class UITexture : UIWidget
{
}
