/*
 * Shows an animated electric shock that switches between red, blue and off, and passes its current
 * type to a train that touches it. Start picks which child renderer to use, sets the first colour,
 * and starts a coroutine. The coroutine re-rolls the type after a random 0–4 s delay and then
 * every 7 s. While visible, Update plays a sprite-sheet animation and turns the sprite toward the
 * camera.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class ElectricShock : MonoBehaviour
{

    private int index;
    private int uindex;
    private int vindex;
    private Vector2 size;
    private Vector2 offset;
    private Transform spritetransform;

    public float tileX = 4;
    public float tileY = 4;
    public float fps = 30;

    MainTrain mt;

    int type = 0; /// -1: red; 0: nothing; 1: blue
    int lasttype = 0;
    public float red_prob = 40f;
    public float blue_prob = 60f;
    WaitForSeconds delay = new WaitForSeconds(7f);
    WaitForSeconds rnddelay;
    Color color_red = new Color(1f, 0.40392157f, 0f, 1f);
    Color color_blue = new Color(0f, 0.40392157f, 1f, 1f);
    Color curcolor;
    MaterialPropertyBlock propBlock;
    int colorID;

    Renderer rend;
    float time;
    Camera camera;

    /// <summary>
    /// Rolls 0–99. Above blue_prob gives blue, below red_prob gives red, and red wins if both
    /// match. With 40 and 60, 0–39 is red, 40–60 is nothing and 61–99 is blue. The property block
    /// is rewritten only when the type changes.
    /// </summary>
    public void gettype(){
        int r = UnityEngine.Random.Range(0, 100);
        lasttype = type;
        type = 0;
        curcolor = Color.grey;
        rend.enabled = false;
        if(r > blue_prob){
            type = 1;
            curcolor = color_blue;
            rend.enabled = true;
        }
        if(r < red_prob){
            type = -1;
            curcolor = color_red;
            rend.enabled = true;
        }

        if(lasttype != type){
            propBlock.SetColor(colorID, curcolor);
            rend.SetPropertyBlock(propBlock);
        }
    }

    void Start()
    {
        camera = Camera.main;
        rnddelay = new WaitForSeconds(UnityEngine.Random.Range(0, 4f));
        if(Advertisment.AD != null){
            if(Advertisment.AD.Is_Chinese){
                rend = this.transform.GetChild(1).GetComponent<Renderer>();
                this.transform.GetChild(0).gameObject.SetActive(false);
                // Disabling the component stops Update, but the coroutine started below keeps
                // re-rolling the type.
                this.enabled = false;
            }else{
                rend = this.transform.GetChild(0).GetComponent<Renderer>();
                spritetransform = this.transform.GetChild(0).GetComponent<Transform>();
                this.transform.GetChild(1).gameObject.SetActive(false);
            }
        }else{
            rend = this.transform.GetChild(0).GetComponent<Renderer>();
            spritetransform = this.transform.GetChild(0).GetComponent<Transform>();
            this.transform.GetChild(1).gameObject.SetActive(false);
        }
        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_TintColor");
        rend.GetPropertyBlock(propBlock);
        gettype();
        propBlock.SetColor(colorID, curcolor);
        rend.SetPropertyBlock(propBlock);
        size = new Vector2(1.0f / tileX, 1.0f / tileY);
        StartCoroutine("change_type");
    }
    /// <summary>
    /// Only red or blue shocks act. The train is found on the collider's parents and receives -1 or
    /// 1.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        if(type != 0){
            mt = other.GetComponentInParent<MainTrain>();
            if(mt != null) mt.start_train_shock(type);
        }
    }
    IEnumerator change_type() {
        yield return rnddelay;
        while(true){
            gettype();

            yield return delay;
        }
    }

    void Update()
    {
        if(rend.isVisible){
            time += Time.deltaTime;
            // Example with a 4x4 sheet at 30 fps: after 1 s the frame is 30 % 16 = 14, which is
            // column 2, row 3 and offset (0.5, 0).
            index = (int)(time * fps);
            index = (int)(index % (tileX * tileY));
            // Split into horizontal and vertical index
            uindex = (int)(index % tileX);
            vindex = (int)(index / tileX);
            // Build offset
            // v coordinate is the bottom of the image in opengl so we need to invert.
            offset = new Vector2(uindex * size.x, 1.0f - size.y - vindex * size.y);
            // Setting the shared material changes every renderer that uses it.
            rend.sharedMaterial.SetTextureOffset("_MainTex", offset);
            rend.sharedMaterial.SetTextureScale("_MainTex", size);
            spritetransform.forward = camera.transform.forward;
        }
    }
}
