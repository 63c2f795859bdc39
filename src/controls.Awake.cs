/*
 * Sets up the train-control scene when the component wakes. It registers this instance as the
 * shared CTRL, caches scene UI, cameras and helper components by object name, and hides the
 * controls and panels that start out off. It then builds the target list from a colon-separated
 * text resource. Outside freeplay that resource is the scene's targets file. When a Freeplay_link
 * object exists, it is a freeplay task file whose first line also feeds the start points and start
 * increment into the objects generator. Freeplay values also pick the season suffix, difficulty,
 * sediment and time of day, which set blocker probabilities, start coroutines and configure
 * lighting and depth-based materials.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using System.Globalization;
using Newtonsoft.Json;


public partial class controls : MonoBehaviour, IDataPersistence {

	void Awake () {

		// Keeps one shared instance in CTRL: when one is already set, that earlier component is
		// destroyed and this one takes its place.
		if (CTRL != null) {

			Destroy (CTRL);
			CTRL = this;

		} else {

			CTRL = this;

		}

        // The wagon slot array is sized once from the data settings value, so it holds at most
        // Max_wagon_count main trains.
        Max_wagon_count = DataSettings.DS.Max_wagon_count;
		mainTrainsInCurrentTrain = new MainTrain[Max_wagon_count];
		keyboard_input_enabled = false;
		
		// Stops the device screen from dimming or locking while this scene runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

				// GameObject.Find returns only active objects, and null for names it cannot find.
				// A renamed or already hidden object therefore makes the following GetComponent
				// call throw. Every lookup below must run before the same object is deactivated
				// further down.
				audiomanager =  GameObject.Find("AudioManager").GetComponent<AudioManager>();

				objgen =  GameObject.Find("objects").GetComponent<ObjectsGenerator>();

				maincamera =  GameObject.Find("Main Camera").GetComponent<Camera>();

				transparent_interface =  GameObject.Find("Panel_transparent_interface").GetComponent<CanvasGroup>();
				top_interface =  GameObject.Find("Panel_top_interface").GetComponent<CanvasGroup>();

				speed_limit =  GameObject.Find("Image_SPEED_LIMIT").GetComponent<CanvasGroup>();
				speed_limit_text =  GameObject.Find("Text_SPEED_LIMIT_TEXT").GetComponent<Text>();

				speed_limit.gameObject.SetActive( false);

				signalrect =  GameObject.Find("Image_SIGNAL").GetComponent<RectTransform>();
				// The signal end position is the start raised by 70 units on y; a start of (0,
				// -40) gives an end of (0, 30).
				signalstartpos = signalrect.anchoredPosition;
				signalendpos = signalstartpos;
				signalendpos.y += 70f;

				// Screens narrower than 16:9 (aspect 1.78) shrink the signal image in proportion.
				// A 4:3 screen, aspect 1.33, scales it to about 0.75 of its current size; wider
				// screens leave it untouched.
				if (maincamera.aspect < 1.78f) {

					signalrect.localScale = signalrect.localScale * (maincamera.aspect / 1.78f);

				}

				door_1_image =  GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<Image>();
				door_2_image =  GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<Image>();

				door1rect =  GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<RectTransform>();
				door2rect =  GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<RectTransform>();

				// Door images keep their local start positions. The end positions move door 1
				// right by 20 and door 2 left by 20 on x, with y and z unchanged.
				door1startpos = door1rect.localPosition;
				door2startpos = door2rect.localPosition;

				door1endpos = door1startpos;
				door2endpos = door2startpos;

				door1endpos.x = door1startpos.x + 20f;
				door2endpos.x = door2startpos.x - 20f;

				door_status_lamp =  GameObject.Find("Image_OPEN_DOOR_lamp").GetComponent<Image>();
				// Color is a value type, so the lamp colour is copied, its alpha set to zero and
				// the copy written back; without the write-back the lamp would keep its old alpha.
				// The connect and disconnect lamps below use the same pattern.
				door_status_color = door_status_lamp.color;
				door_status_color.a = 0;
				door_status_lamp.color = door_status_color;

				connect_status_lamp =  GameObject.Find("Image_CONNECT_lamp").GetComponent<Image>();
				connect_status_color = connect_status_lamp.color;
				connect_status_color.a = 0;
				connect_status_lamp.color = connect_status_color;

				switch_rotation_image =  GameObject.Find("Image_SWITCH_ROTATION").GetComponent<Image>();


				sort_type_image =  GameObject.Find("Image_TYPE_SWITCH").GetComponent<Image>();
				type_set_interface =  GameObject.Find("TYPE_SET").GetComponent<CanvasGroup>();
				type_set_interface_rect =  GameObject.Find("TYPE_SET").GetComponent<RectTransform>();

				disconnect_status_lamp =  GameObject.Find("Image_DISCONNECT_lamp").GetComponent<Image>();
				disconnect_status_color = disconnect_status_lamp.color;
				disconnect_status_color.a = 0;
				disconnect_status_lamp.color = disconnect_status_color;

				// Children of Canvas are reached with transform.Find, which, unlike
				// GameObject.Find, also finds inactive children.
				banner = GameObject.Find("Canvas").transform.Find("Banner").GetComponent<Button>();
				banner.onClick.AddListener(BannerAction);

				canvasRect =  GameObject.Find("Canvas").GetComponent<RectTransform>();
				canvas =  GameObject.Find("Canvas").GetComponent<Canvas>();
				dialog_panel = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;

		dialog_interface =  GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<CanvasGroup>();
		dialog_interface_box_collider =  GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<BoxCollider>();

		dialog_btn1 = GameObject.Find("Button_1").GetComponent<Button>();
		dialog_btn1_rect = GameObject.Find("Button_1").GetComponent<RectTransform>();
		dialog_btn2 = GameObject.Find("Button_2").GetComponent<Button>();
		dialog_text = GameObject.Find("Text_Message").GetComponent<Text>();
		dialog_btn1_text = GameObject.Find("Text_btn1").GetComponent<Text>();
		dialog_btn2_text = GameObject.Find("Text_btn2").GetComponent<Text>();
		 
		dialog_btn_close = GameObject.Find("Button_Close").GetComponent<Button>();
		dialog_btn_close.onClick.AddListener(close_dialog_window);

		// dialog window n2
		dialog_panel_v2 = GameObject.Find("Canvas").transform.Find("Panel_Dialog_v2").gameObject;

		dialog_v2_btn1 = GameObject.Find("Button_1_v2").GetComponent<Button>();
		dialog_v2_btn2 = GameObject.Find("Button_2_v2").GetComponent<Button>();
		dialog_v2_btn3 = GameObject.Find("Button_3_v2").GetComponent<Button>();
		dialog_v2_text = GameObject.Find("Text_Message_v2").GetComponent<Text>();
		dialog_v2_btn1_text = GameObject.Find("Text_btn1_v2").GetComponent<Text>();
		dialog_v2_btn2_text = GameObject.Find("Text_btn2_v2").GetComponent<Text>();
		dialog_v2_btn3_text = GameObject.Find("Text_btn3_v2").GetComponent<Text>();
		 
		dialog_v2_btn_close = GameObject.Find("Button_Close_v2").GetComponent<Button>();
		dialog_v2_btn_close.onClick.AddListener(close_dialog_window_v2);

		// The second dialog panel is hidden only after its buttons and texts have been looked up
		// with GameObject.Find.
		dialog_panel_v2.SetActive(false);
		//End dialog window n2.


				follow_train_lamp =  GameObject.Find("Image_FOLLOW_TRAIN_lamp").GetComponent<Image>();
				// The follow lamp starts with follow_train_status_color, which is not assigned
				// anywhere in Awake.
				follow_train_lamp.color = follow_train_status_color;

				minimapCamera = GameObject.Find("Camera_minimap");
				Minimapcamera = minimapCamera.GetComponent<Camera>();

				camMinimap = minimapCamera.GetComponent<CameraMinimap>();
				
				minimapTarget = GameObject.Find("minimap_target");
				minimapFreetrainDisplayTarget = GameObject.Find("minimap_freetrain_disp_target");

				minimapBackground = GameObject.Find("Canvas").transform.Find("Panel_Minimap").gameObject;
				minimapMainTrain = GameObject.Find("minimapMainTrain").gameObject;
				// The minimap picture is instantiated from a Resources prefab named after the
				// generator's level name plus "_scheme". If no such asset exists, Resources.Load
				// returns null and Instantiate throws.
				minimapMap = Instantiate(Resources.Load(objgen.Level_name + "_scheme")) as GameObject;

				txt_use_zoom = GameObject.Find("Text_USE_ZOOM").GetComponent<Text>();
				
				
				minimap_button = GameObject.Find("Button_Minimap").gameObject;
				minimap_button_btn = minimap_button.GetComponent<Button>();
				minimap_button_text = minimap_button.GetComponentInChildren<Text>();
				minimap_button.SetActive(false);
				// end Minimap

				//start set lamp
				headlight_lamp = GameObject.Find("Image_HEADLIGHT_lamp").GetComponent<Image>();
				insidelight_lamp = GameObject.Find("Image_INSIDELIGHT_lamp").GetComponent<Image>();

				insideLight_image = GameObject.Find("Image_INSIDELIGHT").GetComponent<Image>();


				all_power_image = GameObject.Find("Image_ALL_POWER").GetComponent<Image>();
				all_power_lamp = GameObject.Find("Image_ALL_POWER_lamp").GetComponent<Image>();

				snowplow_image = GameObject.Find("Image_SNOWBLADE").GetComponent<Image>();
				snowplow_image_lamp = GameObject.Find("Image_SNOWBLADE_lamp").GetComponent<Image>();

				settings_lamp = GameObject.Find("Image_SETTINGS_lamp").GetComponent<Image>();

				// These lamps are cached first and then hidden; the cached fields stay usable
				// after SetActive(false).
				settings_lamp.gameObject.SetActive(false);
				headlight_lamp.gameObject.SetActive(false);
				insidelight_lamp.gameObject.SetActive(false);
				all_power_lamp.gameObject.SetActive(false);

				// SETTINGS_PARENT is cached while still active and is only deactivated near the
				// end of Awake.
				settings_parent = GameObject.Find("SETTINGS_PARENT");

				messagesPanel = GameObject.Find("Canvas").transform.Find("Panel_Messages").gameObject;

				savePanel = GameObject.Find("Canvas").transform.Find("Panel_Save").gameObject;

				
				// Hide unused controls
				GameObject.Find("Image_GO").SetActive(false);
				// Each of these is found and deactivated in one step, so GameObject.Find cannot
				// reach them afterwards. Image_SWITCH_ROTATION was cached above, so
				// switch_rotation_image still refers to it.
				GameObject.Find("Image_REVERSE").SetActive(false);
				GameObject.Find("Image_STOP").SetActive(false);
				GameObject.Find("Image_SWITCH").SetActive(false);
				GameObject.Find("Image_HORN").SetActive(false);
				GameObject.Find("Image_MAP").SetActive(false);

				GameObject.Find("Image_CAMERA_v2").SetActive(false);
				GameObject.Find("Image_CAMERA_POINT").SetActive(false);

				GameObject.Find("Image_MAP_OFF").SetActive(false);
				GameObject.Find("Image_MAP_OFF_lamp").SetActive(false);


				GameObject.Find("Image_CONNECT").SetActive(false);
				GameObject.Find("Image_DISCONNECT").SetActive(false);

				GameObject.Find("Image_SWITCH_ROTATION").SetActive(false);

				// hide SETTINGS button and show it into the settings menu later
				GameObject.Find("Image_SETTINGS").SetActive(false);

				// The minimap parts are hidden after all of them are cached; minimapMap here is
				// the instance created above, not the prefab.
				minimapCamera.SetActive(false);
				minimapTarget.SetActive(false);
				minimapBackground.SetActive(false);
				minimapMainTrain.SetActive(false);
				minimapMap.SetActive(false);
				minimapFreetrainDisplayTarget.SetActive(false);


				messagesPanel.SetActive(false);

				savePanel.SetActive(false);

				returnobj = GameObject.Find("return_in_menu_link");
				

				fuel_slider = GameObject.Find("Slider_FUEL").GetComponent<Slider>();
				// The fill image is reached through the slider's "Fill Area/Fill" child path, so
				// renaming those children breaks this lookup.
				fuel_slider_image = GameObject.Find("Slider_FUEL").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();
				fuel_parent = GameObject.Find("FUEL_PARENT");

				recover_slider = GameObject.Find("Slider_RECOVER").GetComponent<Slider>();
				recover_parent = GameObject.Find("RECOVER_PARENT");
				// The recover and repair groups start hidden once their sliders are cached.
				recover_parent.SetActive(false);


				repair_slider = GameObject.Find("Slider_REPAIR").GetComponent<Slider>();
				repair_parent = GameObject.Find("REPAIR_PARENT");
				repair_parent.SetActive(false);
				
				speed_shock_slider = GameObject.Find("Slider_Speed_Shock_Time").GetComponent<Slider>();
				speed_shock_slider_progress_image = GameObject.Find("Slider_Speed_Shock_Time").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();


				cameracontrol =  GameObject.Find("Main Camera").GetComponent<CameraControl>();

				signal_arrow_on_screen = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();

				sarrow =  GameObject.Find("display_target_arrow").GetComponentInChildren<Signal_Arrow>();

				//HL and buttons
				opened_door_image_hl =  GameObject.Find("Image_OPEN_DOOR_HL").GetComponent<Image>();
				connect_image_hl =  GameObject.Find("Image_CONNECT_HL").GetComponent<Image>();
				disconnect_image_hl =  GameObject.Find("Image_DISCONNECT_HL").GetComponent<Image>();
				go_image_hl =  GameObject.Find("Image_GO_HL").GetComponent<Image>();
				reverse_image_hl =  GameObject.Find("Image_REVERSE_HL").GetComponent<Image>();
				stop_image_hl =  GameObject.Find("Image_STOP_HL").GetComponent<Image>();
				switch_image_hl =  GameObject.Find("Image_SWITCH_HL").GetComponent<Image>();
				switch_rotation_image_hl =  GameObject.Find("Image_SWITCH_ROTATION_HL").GetComponent<Image>();
				target_image_hl =  GameObject.Find("Image_TARGET_HL").GetComponent<Image>();
				camera_image_hl =  GameObject.Find("Image_CAMERA_HL").GetComponent<Image>();
				horn_image_hl =  GameObject.Find("Image_HORN_HL").GetComponent<Image>();
				map_image_hl =  GameObject.Find("Image_MAP_HL").GetComponent<Image>();
				crane_image_hl =  GameObject.Find("Image_CRANE_HL").GetComponent<Image>();
				settings_image_hl =  GameObject.Find("Image_SETTINGS_HL").GetComponent<Image>();

				all_power_hl = GameObject.Find("Image_ALL_POWER_HL").GetComponent<Image>();
				snowplow_hl = GameObject.Find("Image_SNOWBLADE_HL").GetComponent<Image>();

				focus_image =  GameObject.Find("Image_BUTTON_FOCUS").GetComponent<Image>();

				Full_level_name = SceneManager.GetActiveScene().name;

				// In mission scenes the highlight and focus images stay enabled but fully
				// transparent (alpha 0), so only their alpha has to change to show them. In other
				// scenes the highlight images are disabled outright.
				if(Full_level_name.Contains("mission")){
				
					focus_color = new Color(0.5f, 0.5f, 0.5f, 0);

					focus_image.color = focus_color;

					hl_color = new Color(1f, 1f, 1f, 0);

					opened_door_image_hl.color = hl_color;
					connect_image_hl.color = hl_color;
					disconnect_image_hl.color = hl_color;
					go_image_hl.color = hl_color;
					reverse_image_hl.color = hl_color;
					stop_image_hl.color = hl_color;
					switch_image_hl.color = hl_color;
					switch_rotation_image_hl.color = hl_color;
					target_image_hl.color = hl_color;
					camera_image_hl.color = hl_color;
					horn_image_hl.color = hl_color;
					map_image_hl.color = hl_color;
					crane_image_hl.color = hl_color;
					settings_image_hl.color = hl_color;

					all_power_hl.color = hl_color;
					snowplow_hl.color = hl_color;

				}else{

					opened_door_image_hl.enabled = false;
					connect_image_hl.enabled = false;
					disconnect_image_hl.enabled = false;
					go_image_hl.enabled = false;
					reverse_image_hl.enabled = false;
					stop_image_hl.enabled = false;
					switch_image_hl.enabled = false;
					switch_rotation_image_hl.enabled = false;
					target_image_hl.enabled = false;
					camera_image_hl.enabled = false;
					horn_image_hl.enabled = false;
					map_image_hl.enabled = false;
					crane_image_hl.enabled = false;
					settings_image_hl.enabled = false;

					all_power_hl.enabled = false;
					snowplow_hl.enabled = false;

				}

				// The focus image is disabled in both branches, whatever colour it was given.
				focus_image.enabled = false;

				// check if freeplay mode
				int extra = 0;

				// Freeplay is detected purely by a Freeplay_link object being present in the
				// scene.
				if (GameObject.Find("Freeplay_link"))
				{
						
						// recreate freeplay_link in current scene to avoid DontDestroyOnLoad conflict
						SceneManager.MoveGameObjectToScene (GameObject.Find("Freeplay_link"), UnityEngine.SceneManagement.SceneManager.GetActiveScene());
						SceneManager.MoveGameObjectToScene (GameObject.Find("DataPersistenceManager"), UnityEngine.SceneManagement.SceneManager.GetActiveScene());

						// A non-empty loadFromFile marks the session as loaded from a save. That
						// later disables blockers, skips the sediment coroutine and skips the
						// random time-of-day roll.
						if ( (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).loadFromFile != "" ){

							loadedFromSave = true;
						}

						freeplay = true;
						decouple_speed_limit = 14f;

						GameObject.Find("Image_MISSION_PROGRESS").SetActive(false);

						// The level name gains task and difficulty suffixes; scene "city", task
						// "cargo" and difficulty 1 give "city_cargo_1". In freeplay this makes the
						// later equality test against "mission_16" false.
						Full_level_name = Full_level_name + "_" + (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).task
						+ "_" + (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).difficulty;

						// A non-zero power type first tries a task file ending in "_diesel".
						// Resources.Load returns null when that file is missing, so the if falls
						// through and the plain task file below is used.
						if ((GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).train_power_type != 0)
						{

								if ( Resources.Load<TextAsset> ("Freeplay/" + SceneManager.GetActiveScene().name + "_" + 
											(GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).task + "_diesel"))
								{

									targets_text = Resources.Load<TextAsset> ("Freeplay/" + SceneManager.GetActiveScene().name + "_" + 
											(GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).task + "_diesel").text;

								}

						}	
						
						// default condition
						if (targets_text == "")
							{
								// Used when no diesel-specific text was loaded; this file must
								// exist, or reading .text on the null result throws.
								targets_text = Resources.Load<TextAsset> ("Freeplay/" + SceneManager.GetActiveScene().name + "_" + 
														(GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).task).text;
							}
							
					extra = 1;

					if ((GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).task.Contains("free_hunt"))
						free_hunt_mode = true;

					difficulty = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).difficulty;

				// for free hunt mode added independent mainTrain and two targets
				// default missions have static pos for targets
					if (free_hunt_mode)
					{

						// Free hunt appends two more target lines, then inserts two placeholder
						// lines with target number -100 after the first two lines of the text.
						targets_text += "\n11:-1:-1:none\n8:-1:-1:none";

						int i = 0;
	
						// Each pass moves i to just past the next newline, so after two passes i
						// is the start of the third line. With "S\nA\nB" the placeholders land
						// between A and B. The appended lines guarantee that at least two newlines
						// exist.
						for (int j=0; j < 2; j++) {
							
							i = targets_text.IndexOf ("\n", i) + 1;
						}
							
						targets_text = targets_text.Insert (i, "-100:-1:-1:none\n-100:-1:-1:none\n");
					}

					// Time of day and sediment come from the link only in freeplay; missions
					// overwrite night_mode_value further down.
					night_mode_value = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).time_of_day;

					sediment_mode_value = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).sediment;

				}else{
					// Outside freeplay the scene's targets file has no start-point line, so extra
					// stays 0 and every line becomes a target.
					targets_text = Resources.Load<TextAsset>("targets/" + SceneManager.GetActiveScene().name + "_targets").text;
				}

				// Lines are split on "\n" only; the loop below strips the trailing "\r" from each
				// target line.
				string[] lines = targets_text.Split('\n');
				string[] words;

				
				if (extra == 1){ 
					// In freeplay the first line holds start points, so targets gets one slot
					// fewer than there are lines.
					targets = new Targets[lines.Length - 1];
	
					// All words except the last are start points, and the last is the start
					// increment. "12:15:20:3" gives start points {12, 15, 20}, start point 12 and
					// increment 3. A trailing "\r" here is accepted by Int32.Parse as trailing
					// white space.
					words = lines [0].Split(':');
					
	
					int[] masSTARTPOINT = new int[words.Length - 1];
					
					for (int j = 0; j < masSTARTPOINT.Length; j++) 
					{
						
						masSTARTPOINT[j] = Int32.Parse (words [j]);
						
					}
					
					
					objgen.Main_train_name = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).train; 
					
					objgen.Main_train_color_version = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).train_color_version; 
					
					objgen.Main_train_start_point = Int32.Parse (words[0]); 
						
					objgen.Main_train_start_points = masSTARTPOINT;
					
					objgen.Main_train_start_increment = Int32.Parse (words[words.Length - 1]); 

				}
				else
				{
					targets = new Targets[lines.Length];
				}

				// season

				// season type can be from 0 to 3
				if ((GameObject.Find("Freeplay_link"))) {
					
					season = (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>()).season;
					
					// Season 0 to 3 selects the summer, autumn, winter or spring material suffix;
					// any other value leaves the generator's suffix unchanged.
					switch (season){
						case 0:
						objgen.Material_sufix = "_summer";
						break;

						case 1:
						objgen.Material_sufix = "_autumn";
						break;

						case 2:
						objgen.Material_sufix = "_winter";
						break;

						case 3:
						objgen.Material_sufix = "_spring";
						break;

					}

				}else{

					// Without freeplay, season is derived backwards from the suffix the generator
					// already has; an unknown suffix leaves season unchanged.
					switch(objgen.Material_sufix){

						case "_summer":
						season = 0;
						break;

						case "_autumn":
						season = 1;
						break;

						case "_winter":
						season = 2;
						break;

						case "_spring":
						season = 3;
						break;

					}
				}


				Color lightColor;

				// Ambient light defaults to #E6F1FF and switches to #B2CEFF when the material
				// suffix is winter.
				ColorUtility.TryParseHtmlString("#E6F1FF", out lightColor);

				if (objgen.Material_sufix == "_winter") ColorUtility.TryParseHtmlString("#B2CEFF", out lightColor);

				RenderSettings.ambientLight = lightColor;


				// User prefs load before the target parsing and before the difficulty, night-mode
				// and depth-quality values below are read.
				LoadUserPrefs();
	
				

				// The loop starts at extra so the freeplay start-point line is skipped, and it
				// writes to i - extra so targets is filled from index 0.
				for (int i = extra; i < lines.Length; i++) {

					// Defaults for the fields a line may omit: objPos 0, destinationX 100, both
					// trigger distances -100 and no graphics delay.
					float objPos = 0f;
					float destinationX = 100f;
					float triggerToDistanceX = -100f;
					float triggerFromDistanceX = -100f;
					float graphicsOutDelay = 0f;

					lines[i] = lines[i].Replace("\r", "");

					// Fields: 0 is the target number, 1 and 2 are integers, 3 is an object name.
					// Six or more words add objPos (4) and destinationX (5). A trigger spec
					// "x|from|span|delay" sits at word 4 with five words and at word 6 with seven
					// words; six words carry no trigger.
					words = lines[i].Split(':');

					// optional objPos (z-pos) override parameter in targets text file
					if(words.Length >= 6){

							// InvariantCulture makes the decimal point parse the same way on every
							// device locale.
							objPos = Single.Parse (words[4], CultureInfo.InvariantCulture);

						// optional destinationX parameter
						destinationX = Single.Parse (words [5], CultureInfo.InvariantCulture);

					}
					
					// optional parameter, change cargo type trigger
					if(words.Length == 5 || words.Length == 7){
							int i_val = 4;
							// hook container type
							if(words.Length == 7){				
								i_val = 6;

							
							}// end if container type

						// vals[0] is not read; vals[1] to vals[3] give the start distance, the
						// span and the delay.
						string[] vals = words[i_val].Split('|');
						
						triggerFromDistanceX = Single.Parse (vals[1], CultureInfo.InvariantCulture);

						if (!freeplay && difficulty != 2f){
							
							float diffCorrectValue = 40f;

							if(difficulty == 1){
								diffCorrectValue = 20f;
							}

							triggerFromDistanceX += i*diffCorrectValue;
						}

						// The end distance lies the span below the start, so a start of 170 with a
						// span of 30 gives 140.
						triggerToDistanceX = triggerFromDistanceX - Single.Parse (vals[2], CultureInfo.InvariantCulture);
						
						graphicsOutDelay = Single.Parse (vals[3], CultureInfo.InvariantCulture);
						
					}


					// "beep to get" trigger flag
					int target_N = Int32.Parse (words [0]);

					bool signal_beep_to_get = false;

					// Code 101 is stored as target 1 with the beep-to-get flag set; every other
					// number is kept as written.
					if(target_N == 101){

						target_N = 1;

						signal_beep_to_get = true;
					}




					// GameObject.Find yields null when the named object is missing or inactive, so
					// the name is also passed on alongside the fixed -100 argument.
					targets[i - extra] = new Targets (

								target_N, 
								Int32.Parse (words [1]), 
								Int32.Parse (words [2]), 
								objPos,
								destinationX,

								GameObject.Find (words [3]), 
								words [3],
								-100f,
								triggerFromDistanceX,
								triggerToDistanceX,
								graphicsOutDelay,
								
								signal_beep_to_get);

				}



					// Blocker probability follows difficulty 0, 1 or 2; any other value keeps 1.
					float proc = 1f;

					switch(difficulty){

						case 0:
						proc = difficulty_blocker_prop_easy;
						
						break;

						case 1:
						proc = difficulty_blocker_prop_medium;

						break;

						case 2:
						proc = difficulty_blocker_prop_hard;
						break;

					}


					// This collects the active Blocker components under tupiki, nested ones
					// included. After a save load each gets propability 100 and is disabled;
					// otherwise each gets the difficulty value.
					Blocker[] mas_blockers = GameObject.Find("tupiki").GetComponentsInChildren<Blocker>();
					
					for (int i = 0; i < mas_blockers.Length; i++) {

						if(loadedFromSave){
							mas_blockers[i].propability = 100f;

							mas_blockers[i].enabled = false;

						}else{
							mas_blockers[i].propability = proc;

						}

					}

					//End for blockers	

					// start sediment func
					if (sediment_mode_value == 1 && !loadedFromSave) {
						
						// The sediment coroutine starts only for sediment mode 1 on a fresh start,
						// not after a save load.
						StartCoroutine(SedimentControl());
						
					}	
					//End sediment control on


					// BEGIN Night mode
					
					if (!freeplay){

					// Missions ignore the link's time of day and use time_of_day_missions_value
					// instead.
					night_mode_value = time_of_day_missions_value;
						
					}
					
					dirLight = GameObject.Find("Directional Light").GetComponent<Light>();
					
					// Any non-zero mode sets up depth and the time-of-day table; mode 0 skips all
					// of it and ends with timeOfDay 0.
					if (night_mode_value > 0 ) {
						
						// quality improve 1 - RenderTexture require lots of resources, but shader can use the _CameraDepthTexture version also with forwardShader
						if(z_depth_quality_value == 1){

									// Quality 1 uses the main camera's own depth texture and turns
									// _CUSTOM_DEPTH off on the depth-using materials. Any other
									// quality adds a DepthCamera and turns the keyword on.
									maincamera.depthTextureMode = DepthTextureMode.Depth;

									for(int i = 0; i < MaterialChangedByTimeofDay.Length; i++){

									if (MaterialChangedByTimeofDay[i].usesDepth)
										MaterialChangedByTimeofDay[i].material.DisableKeyword("_CUSTOM_DEPTH");

							}
						
						}else{
						
						GameObject depthCamera = Instantiate(Resources.Load("DepthCamera") as GameObject);
						
						// The depth camera is parented to the main camera with zero local offset
						// and identity rotation, so it shares the main camera's view.
						depthCamera.transform.parent = maincamera.transform;
						
						depthCamera.transform.localPosition = Vector3.zero;
						depthCamera.transform.localRotation = Quaternion.identity;
						
								

						for(int i = 0; i < MaterialChangedByTimeofDay.Length; i++){

							if (MaterialChangedByTimeofDay[i].usesDepth)
								MaterialChangedByTimeofDay[i].material.EnableKeyword("_CUSTOM_DEPTH");

							}


					}
						
						// Entries 1 to 3 lower their first value by 0.3, so 3.51 becomes 3.21,
						// while entry 0 keeps 2.1. The last argument is given per mille: 250 /
						// 1000 = 0.25.
						float starLightIntensityDif = 0.3f;

						Color lightColor_a;

						ColorUtility.TryParseHtmlString("#FFECC9", out lightColor_a);
						
						Color emiColor_a;
						ColorUtility.TryParseHtmlString("#CFD9E7", out emiColor_a);

		// Entry 0's third colour, (230, 241, 255) / 255, equals the default ambient #E6F1FF set
		// above.
		timeOfDaySettingsArray[0] = new controls.TimeOfDaySettings(2.1f, lightColor_a, new Color(230f / 255f, 241f / 255f, 1f), emiColor_a, 250f / 1000f);

						ColorUtility.TryParseHtmlString("#FF6500", out lightColor_a);
						ColorUtility.TryParseHtmlString("#3F4348", out emiColor_a);

						timeOfDaySettingsArray[1] = new controls.TimeOfDaySettings(3.51f - starLightIntensityDif, lightColor_a, new Color(136f / 255f, 177f / 255f, 231f / 255f), emiColor_a, 600f / 1000f);

						ColorUtility.TryParseHtmlString("#088BB4", out lightColor_a);
						ColorUtility.TryParseHtmlString("#272727", out emiColor_a);

						timeOfDaySettingsArray[2] = new controls.TimeOfDaySettings(1.4f - starLightIntensityDif, lightColor_a, new Color(0f, 144f / 255f, 238f / 255f), emiColor_a, 1000f / 1000f);

						ColorUtility.TryParseHtmlString("#EE9218", out lightColor_a);
						ColorUtility.TryParseHtmlString("#3F4348", out emiColor_a);

						timeOfDaySettingsArray[3] = new controls.TimeOfDaySettings(3.07f - starLightIntensityDif, lightColor_a, new Color(193f / 255f, 208f / 255f, 229f / 255f), emiColor_a, 600f / 1000f);
						
						// Shader property IDs are cached once so they can be reused instead of
						// looking up the names each time.
						_Opacity = Shader.PropertyToID("_Opacity");
						_Emission = Shader.PropertyToID("_Emission");


						// if night_mode_value is 3, then game chooses randomly one of the four time of day settings
						
						if (night_mode_value == 3)
						{
							
							// Mode 3 picks a random entry from 0 to 3, because the int Range upper
							// bound is exclusive, and starts the time-of-day coroutine. This
							// happens only on a fresh start; after a save load neither is done
							// here.
							if (!loadedFromSave){


									timeOfDay = UnityEngine.Random.Range(0, 4);
							
							StartCoroutine (TimeOfTheDayCoroutine ());

							}


						} else {
							
							// Other non-zero modes are used directly as the table index and
							// applied to the lighting and materials at once.
							timeOfDay = night_mode_value;
							
							SetTimeOfTheDay(timeOfDay);
							
							SetMaterialsByTimeOfDay(timeOfDay, true);
							
						}
						
					}
					
					if (night_mode_value == 0 ) timeOfDay = 0f;


					// END set night mode conditions
					
					GameObject.Find("SETTINGS_PARENT").SetActive(false);

					// all power is available in mission 16 and in freeplay once mission 16 is completed
					if((Full_level_name == "mission_16" || (mission_complete_value >= 16f && freeplay))){
						
						// The full level name equals mission_16 only outside freeplay, so freeplay
						// instead relies on mission_complete_value reaching 16.
						allowAllPower = true;
						
						
					}

		}


}
