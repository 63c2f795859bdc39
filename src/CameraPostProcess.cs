/*
 * Applies colour correction by blitting each rendered camera image through a material, whose red,
 * green and blue multipliers are each scaled by Mult and sent with a contrast value.
 */
using UnityEngine;

// средство постобработки изображения камеры

[ExecuteInEditMode]
public class CameraPostProcess : MonoBehaviour
{
    public float Mult = 1;
    public Material material;

    public float RedMult = 1;
    public float GreenMult = 1;
    public float BlueMult = 1;
    public float Contrast = 1;

    void Start()
    {
        // The material values are written only here, so later changes to these fields don't reach
        // the material until Start runs again.
        material.SetFloat("_RedMult", RedMult * Mult);
        material.SetFloat("_GreenMult", GreenMult * Mult);
        material.SetFloat("_BlueMult", BlueMult * Mult);
        material.SetFloat("_Contrast", Contrast);
    }

    // Postprocess the image
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        Graphics.Blit(source, destination, material);

    }
}
