/*
 * Switches grid tiles of world objects on and off by their distance from the camera, spreading the
 * work over FixedUpdate ticks. Each child is named "<x>x<z>" with its tile coordinates, and
 * distance is counted in whole tiles as |dx|+|dz|. A round-robin cursor checks a few tiles per
 * tick through the strategy held in update_cur: hard mode toggles GameObjects directly, smooth
 * mode asks TileEnable to do it with delay, and a one-second camera-change mode scans twice as
 * fast and only enables tiles. Start also gives terrain pieces channel-keyed materials and their
 * own shadow textures when shadows are on.
 */
using System;
using UnityEngine;


public class DisableFarObjects : MonoBehaviour
{

    string Level_name;
    /// <summary>
    /// Length in seconds of the faster camera-change mode, counted in fixed time steps.
    /// </summary>
    private static float update_during_camera_change_time = 1f;
    private float time_cur;

    delegate void delegate_update();
    public delegate void delegate_restart();

    /// <summary>
    /// Tile x and z coordinates parsed from the child names, at the same index as child and
    /// childTileEnable.
    /// </summary>
    int[] xPos;
    int[] zPos;
    /// <summary>
    /// Maps tile coordinates minus xOffset and zOffset to a child index; filled at the end of
    /// Start.
    /// </summary>
    int[,] objNum;

    
    /// <summary>
    /// World units per tile: x = 1234 falls in tile floor(1234 / 500) = 2.
    /// </summary>
    public float unit = 500;
    /// <summary>
    /// Distances are whole numbers, so 1.5 keeps a tile's own cell and its four edge neighbours
    /// (distance 1) while diagonal neighbours (distance 2) are turned off.
    /// </summary>
    public float dist = 1.5f;
    /// <summary>
    /// Replaced in Awake by DataSettings.steps_to_refresh_objects, which grows with the train's
    /// wagon count.
    /// </summary>
    public int steps = 10;

    Transform main_train_trans;
    CameraControl cc;

    GameObject[] child;
    TileEnable[] childTileEnable;
    int xCur;
    int xStart;
    int xEnd;
        
    int zCur;
    int zStart;
    int zEnd;

    /// <summary>
    /// Starts at 1000 and is lowered to the smallest tile coordinate in Start.
    /// </summary>
    int xOffset = 1000;
    int zOffset = 1000;

    GameObject[] terrain;
    MaterialPropertyBlock propBlock;
    Renderer renderer;
    String name;

    /// <summary>
    /// Called every FixedUpdate; the restart methods and set_update_during_camera_change swap which
    /// strategy runs.
    /// </summary>
    delegate_update update_cur;
    public delegate_restart restart;

    float calc_dist;
    /// <summary>
    /// Round-robin position shared by every update strategy; it wraps to 0 after the last tile, so
    /// every tile is checked in turn.
    /// </summary>
    int cur_obj;

    private void Awake()
    {
        steps = DataSettings.DS.steps_to_refresh_objects;
    }

    /// <summary>
    /// Only turns on the tiles near the train; far tiles are left for the periodic scan to turn
    /// off.
    /// </summary>
    public void restart_hard()
    {
        update_cur = update_hard;
        for (int i = 0; i < child.Length; i++)
        {
            // Example: a train at x = 1234, z = -20 lies in cell (2, -1), since floor(-0.04) = -1;
            // tile "3x-1" is at distance |3-2| + 0 = 1 and is enabled.
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if(calc_dist <= dist)
            {
                child[i].SetActive(true);
            } 
        }        
    }

    /// <summary>
    /// Same as restart_hard, but goes through TileEnable.enable and leaves the smooth scan running
    /// afterwards.
    /// </summary>
    public void restart_smooth()
    {
        update_cur = update_smooth;
        for (int i = 0; i < child.Length; i++)
        {
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if (calc_dist <= dist)
            {
                childTileEnable[i].enable();
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        terrain = GameObject.FindGameObjectsWithTag("terrain");
        // A missing key reads as 0, which skips the whole shadow setup.
        if (PlayerPrefs.GetInt("ShadowQuality") != 0)
        {
            propBlock = new MaterialPropertyBlock();

            Texture[] ShadowTex = Resources.LoadAll<Texture>("terrain\\" + Level_name + "\\RGBshadows\\");
                       
            // One material per colour channel, shared by all terrain pieces of that channel; each
            // piece's own shadow texture goes in through the property block instead.
            Material materialRed = new Material(terrain[0].GetComponent<Renderer>().material);
            Material materialGreen = new Material(terrain[0].GetComponent<Renderer>().material);
            Material materialBlue = new Material(terrain[0].GetComponent<Renderer>().material);

            Material materialShadowRed = null;
            Material materialShadowGreen = null;
            Material materialShadowBlue = null;

            Material materialDepthRed = null;
            Material materialDepthGreen = null;
            Material materialDepthBlue = null;


            for (int a = 0; a < ShadowTex.Length; a++)
            {
                //  *****  Shadow ***** 
                String[] keywords2 = ShadowTex[a].name.Split(new Char[] { '_' });

                for (int z = 0; z < keywords2.Length; z++)
                {

                    for (int k = 0; k < terrain.Length; k++)
                    {
                        if (terrain[k].name == "terrain" + keywords2[z])
                        {
                            renderer = terrain[k].GetComponent<Renderer>();
                            // Pieces with more materials are expected to carry a shadow material
                            // at index 1 and a depth material at index 2.
                            if (renderer.materials.Length == 1)
                            {
                                if (z == 0)
                                {
                                    renderer.sharedMaterial = materialRed;
                                    renderer.sharedMaterial.EnableKeyword("_COLOR_RED");
                                }
                                if (z == 1)
                                {
                                    renderer.sharedMaterial = materialGreen;
                                    renderer.sharedMaterial.EnableKeyword("_COLOR_GREEN");
                                }
                                if (z == 2)
                                {
                                    renderer.sharedMaterial = materialBlue;
                                    renderer.sharedMaterial.EnableKeyword("_COLOR_BLUE");
                                }
                            }
                            else
                            {
                                
                                // The shadow and depth copies are made once, from the first
                                // multi-material piece found, and then shared.
                                if (materialShadowRed == null)
                                {
                                    materialShadowRed = new Material(terrain[k].GetComponent<Renderer>().materials[1]);
                                    materialShadowGreen = new Material(terrain[k].GetComponent<Renderer>().materials[1]);
                                    materialShadowBlue = new Material(terrain[k].GetComponent<Renderer>().materials[1]);

                                    materialDepthRed = new Material(terrain[k].GetComponent<Renderer>().materials[2]);
                                    materialDepthGreen = new Material(terrain[k].GetComponent<Renderer>().materials[2]);
                                    materialDepthBlue = new Material(terrain[k].GetComponent<Renderer>().materials[2]);

                                }

                                if (z == 0)
                                {
                                    renderer.sharedMaterials = new Material[] { materialRed, materialShadowRed, materialDepthRed };
                                    renderer.sharedMaterials[0].EnableKeyword("_COLOR_RED");
                                    renderer.sharedMaterials[1].EnableKeyword("_COLOR_RED");
                                    renderer.sharedMaterials[2].EnableKeyword("_COLOR_RED");
                                }
                                if (z == 1)
                                {
                                    renderer.sharedMaterials = new Material[] { materialGreen, materialShadowGreen, materialDepthGreen };
                                    renderer.sharedMaterials[0].EnableKeyword("_COLOR_GREEN");
                                    renderer.sharedMaterials[1].EnableKeyword("_COLOR_GREEN");
                                    renderer.sharedMaterials[2].EnableKeyword("_COLOR_GREEN");
                                }
                                if (z == 2)
                                {
                                    renderer.sharedMaterials = new Material[] { materialBlue, materialShadowBlue, materialDepthBlue };
                                    renderer.sharedMaterials[0].EnableKeyword("_COLOR_BLUE");
                                    renderer.sharedMaterials[1].EnableKeyword("_COLOR_BLUE");
                                    renderer.sharedMaterials[2].EnableKeyword("_COLOR_BLUE");
                                }
                            }
                            // The same texture goes to every piece named in this file name.
                            renderer.GetPropertyBlock(propBlock);
                            propBlock.SetTexture("_ShadowTex", ShadowTex[a]);
                            renderer.SetPropertyBlock(propBlock); // обновить параметры материала
                            // Only the first terrain object with a matching name is set up.
                            break;
                        }
                    }
                }
            }
            
        }

      

        // The train's position is used only for the first activation and the restart methods; the
        // periodic scans follow the camera's curpos.
        main_train_trans = GameObject.Find("train").transform.GetChild(0).GetComponent<Transform>();
        cc = GameObject.Find("Main Camera").GetComponent<CameraControl>();


        child = new GameObject[transform.childCount];
        childTileEnable = new TileEnable[transform.childCount];
        xPos = new int[transform.childCount];
        zPos = new int[transform.childCount];

        int xMax = -1000;
        int zMax = -1000;

        for (int i = 0; i < transform.childCount; i++)
        {
            child[i] = transform.GetChild(i).gameObject;

            childTileEnable[i] = child[i].GetComponent<TileEnable>();
            // "12x-3" gives xPos 12 and zPos -3; a child named any other way makes int.Parse
            // throw.
            String[] keywords = child[i].name.Split(new Char[] { 'x' });

            xPos[i] = int.Parse(keywords[0]);
            zPos[i] = int.Parse(keywords[1]);

            if (xPos[i] < xOffset)
            {
                xOffset = xPos[i];
            }
            if (zPos[i] < zOffset)
            {
                zOffset = zPos[i];
            }

            if (xPos[i] > xMax)
            {
                xMax = xPos[i];
            }
            if (zPos[i] > zMax)
            {
                zMax = zPos[i];
            }


            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - Mathf.Floor(main_train_trans.position.x / unit)) + Mathf.Abs(zPos[i] - Mathf.Floor(main_train_trans.position.z / unit)));
            if (calc_dist > dist)
            {
                child[i].SetActive(false);
            }
            else
            {
                child[i].SetActive(true);
            }

        }

        // Turns the largest coordinates into counts: with x from 2 to 7, xMax becomes 7 - 2 + 1 =
        // 6 columns.
        xMax = xMax - xOffset + 1;
        zMax = zMax - zOffset + 1;

        objNum = new int[xMax, zMax];
        for (int i = 0; i < transform.childCount; i++)
        {
            objNum[xPos[i] - xOffset, zPos[i] - zOffset] = i;
        }

        restart = restart_hard;
        update_cur = update_hard;
    }

    /// <summary>
    /// The timer is checked before the scan, so the tick that passes one second still scans before
    /// hard mode takes over. It returns after enabling one tile, leaving the cursor on that tile
    /// for the next tick.
    /// </summary>
    void update_hard_during_camera_change()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > DisableFarObjects.update_during_camera_change_time)
        {
            update_cur = update_hard;
        }

        for (int i = 0; i < steps*2; i++)
        {
            xCur = (int)Mathf.Floor(cc.curpos.x / unit);
            zCur = (int)Mathf.Floor(cc.curpos.z / unit);
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur));

            if (calc_dist <= dist)
            {
                if(child[cur_obj].activeSelf == false)
                {
                    child[cur_obj].SetActive(true);
                    return;
                }
            }

            cur_obj += 1;
            if(cur_obj > xPos.Length - 1)
            {
                cur_obj = 0;
            }
        }
    }

    /// <summary>
    /// Smooth counterpart: it calls enable_delayed on every near tile it meets, without stopping
    /// early, and switches back to update_smooth after the same one-second window.
    /// </summary>
    void update_smooth_during_camera_change()
    {
        time_cur += Time.fixedDeltaTime;
        if (time_cur > DisableFarObjects.update_during_camera_change_time)
        {
            update_cur = update_smooth;
        }

        for (int i = 0; i < steps*2; i++)
        {
            xCur = (int)Mathf.Floor(cc.curpos.x / unit);
            zCur = (int)Mathf.Floor(cc.curpos.z / unit);
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur));

            if (calc_dist <= dist)
            {
                childTileEnable[cur_obj].enable_delayed();
            }

            cur_obj += 1;
            if (cur_obj > xPos.Length - 1)
            {
                cur_obj = 0;
            }
        }
    }

    /// <summary>
    /// Makes at most one SetActive change per tick and returns without moving the cursor. The next
    /// tick finds that tile already in the right state and moves on.
    /// </summary>
    void update_hard()
    {

        for (int i = 0; i < steps ; i++)
        {
            xCur = (int)Mathf.Floor(cc.curpos.x / unit);
            zCur = (int)Mathf.Floor(cc.curpos.z / unit);
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur));

            if (calc_dist > dist)
            {
                if (child[cur_obj].activeSelf == true)
                {
                    child[cur_obj].SetActive(false);
                    return;
                }
            }
            else
            {
                if (child[cur_obj].activeSelf == false)
                {
                    child[cur_obj].SetActive(true);
                    return;
                }
            }

            cur_obj += 1;
            if (cur_obj > xPos.Length - 1)
            {
                cur_obj = 0;
            }
        }
    }

    /// <summary>
    /// Unlike update_hard, it never returns early and asks TileEnable to enable or disable every
    /// tile it checks, whatever the tile's current state.
    /// </summary>
    void update_smooth()
    {

        for (int i = 0; i < steps; i++)
        {
            xCur = (int)Mathf.Floor(cc.curpos.x / unit);
            zCur = (int)Mathf.Floor(cc.curpos.z / unit);
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[cur_obj] - xCur) + Mathf.Abs(zPos[cur_obj] - zCur));

            if (calc_dist > dist)
            {
                childTileEnable[cur_obj].disable_delayed();
            }
            else
            {
                childTileEnable[cur_obj].enable_delayed();
            }

            cur_obj += 1;
            if (cur_obj > xPos.Length - 1)
            {
                cur_obj = 0;
            }
        }
    }

    void FixedUpdate()
    {
        update_cur();
    }

    /// <summary>
    /// Restarts the one-second window and always picks the hard variant of the camera-change scan.
    /// </summary>
    public void set_update_during_camera_change()
    {
        time_cur = 0;
        update_cur = update_hard_during_camera_change;
    }

    /// <summary>
    /// Turns on every tile near pos in one pass, without waiting for the round-robin scan; it never
    /// turns tiles off.
    /// </summary>
    public void fast_enable_near_pos(Vector3 pos)
    {
        xCur = (int)Mathf.Floor(pos.x / unit);
        zCur = (int)Mathf.Floor(pos.z / unit);

        for (int i = 0; i < xPos.Length; i++)
        {
            calc_dist = Mathf.Floor(Mathf.Abs(xPos[i] - xCur) + Mathf.Abs(zPos[i] - zCur));

                if (calc_dist <= dist)
                {
                    if(child[i].activeSelf != true)
                    {
                        child[i].SetActive(true);
                    }
                }
        }
    }
}
