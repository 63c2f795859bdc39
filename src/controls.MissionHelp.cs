/*
 * Chooses which target the player pursues after switching locomotives in free-hunt mode, and runs
 * per-mission tutorial coroutines that show localized hints in a fixed order. The selection method
 * reads the shared targets array and the name of the coupled wagon. It writes currentTarget,
 * releases any reserved path, and updates the on-screen arrow and the pathanalizer display. Each
 * mission coroutine moves to its next hint by polling shared state every 0.1 s: currentTarget,
 * signal_arrow_on_screen.target_dist, train flags and train position. The tutorials therefore
 * depend on other code advancing currentTarget as targets are completed. Missions 4 and 6 also
 * lower a dummy train's speed limits on first play, depending on difficulty.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public partial class controls : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// Recomputes currentTarget after a train switch, but only in free-hunt mode. Throughout, -10
	/// means no target was found.
	/// </summary>
	private void set_switched_train_targets_in_free_hunt_mode()
	{
		if (!free_hunt_mode) { return; }

		// The periodic check is stopped before currentTarget changes. It is restarted only when a
		// locomotive target is chosen further down.
		StopCoroutine("Check_Target_Pereodicaly");
		check_target_pereodicaly_running = false;
		// The old reservation was made for the previous target's station and path under
		// last_train_id, so it is released with those values. The flag is cleared so the path is
		// not released a second time.
		if (target_path_reserved)
		{
			pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
			target_path_reserved = false;
		}

		// A lone locomotive has no wagon to match. No target is chosen, and the arrow points at
		// the train itself. displaytarget_by_num_queue(-1, 0, 1) is the same no-target display
		// used at the end of the coupled branch.
		if (!train.connect_status) // если одиночный тепловоз
		{
			currentTarget = -10;
			signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
			pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
		}
		else // сцепка тепловоза
		{
			signal_arrow_on_screen.Set_Train_to_Display(null);
			currentTarget = -10; // если таргет не найден
			// First pass: looks for the first target tied to the coupled wagon
			// train.wagon_tc[train.index_for_target] whose completeTime is below -99, meaning it
			// is still pending. For a wagon-type station entry, the chosen index is i - 1, the
			// entry just before it.
			for (int i = 0; i < targets.Length; i++)
			{
				if (targets[i].gameobject != null)
				{
					if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.station) // таргет это вагон
					{
						if (targets[i].completeTime < -99) // если не сдан на предыдущем тепловозе
						{
							currentTarget = i - 1;
							break;
						}
					}
					else if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.spot_to_target && targets[i].station == 1) // таргет это загрузчик
					{
						// For a loader entry (station == 1), i is moved in place to the next
						// station-type entry, and that entry is tested. If the test fails, the
						// outer loop continues after that entry.
						i++;
						while (targets[i].type != TargetType.station)
						{
							i++;
							if (i >= targets.Length) { break; }
						}
						if (targets[i].completeTime < -99) // если не сдан на предыдущем тепловозе
						{
							currentTarget = i - 1;
							break;
						}
					}
				}
				else if (targets[i].type == TargetType.station && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && targets[i].completeTime < -99) // таргет это непривязанный к вагону трейлер
				{
					// For a trailer not bound to a wagon, the search runs forward from i and then
					// backward for the first entry that names the wagon and passes
					// is_target_wagon_in_target. Here currentTarget is j itself, not j - 1. The
					// outer loop ends after this block even if neither search matched, leaving
					// currentTarget at -10.
					bool is_found = false;
					for (int j = i; j < targets.Length; j++)
					{
						if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(j))
						{
							is_found = true;
							currentTarget = j;
							break;
						}
					}
					if (is_found) { break; }
					for (int j = i - 1; j >= 0; j--)
					{
						if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(j))
						{
							currentTarget = j;
							break;
						}
					}
					break;
				}
			}
			// Second pass, reached when nothing pending was found: every target tied to this wagon
			// is marked pending again with -100, so a later first pass can match it. currentTarget
			// comes from the first match, using the same i - 1 and skip-to-station rules as the
			// first pass.
			if (currentTarget == -10) // если на предыдущих тепловозах не удалось сдать вагоны, то сдаём на текущем любые
			{
				bool is_first = true;
				for (int i = 0; i < targets.Length; i++)
				{
					if (targets[i].gameobject != null)
					{
						if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.station) // таргет это вагон
						{
							targets[i].completeTime = -100; // сдаём любые
							if (is_first)
							{
								is_first = false;
								currentTarget = i - 1;
							}
						}
						else if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.spot_to_target && targets[i].station == 1) // таргет это загрузчик
						{
							i++;
							while (targets[i].type != TargetType.station)
							{
								i++;
								if (i >= targets.Length) { break; }
							}
							targets[i].completeTime = -100; // сдаём любые
							if (is_first)
							{
								is_first = false;
								currentTarget = i - 1;
							}
						}
					}
					else if (targets[i].type == TargetType.station && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name)) // таргет это непривязанный к вагону трейлер
					{
						// All unbound trailer entries are reset. Only a forward search from the
						// first of them can set currentTarget, and there is no backward search in
						// this pass.
						targets[i].completeTime = -100; // сдаём любые

						if (is_first)
						{
							for (int j = i; j < targets.Length; j++)
							{
								if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) && is_target_wagon_in_target(j))
								{
									is_first = false;
									currentTarget = j;
									break;
								}
							}
						}
					}
				}
			}
			// Both passes failed, so this falls back to the same display used for a lone
			// locomotive.
			if (currentTarget == -10) // если таргет не найден
			{
				signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
				pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
			}
			else // если таргет найден
			{

				// меняем таргет на локомотивный, если цели вагоны и они уже пригнаны одним тепловозом
				if (check_all_target_wagons_are_connected(-1))
				{
					// When every target wagon is already coupled and the chosen entry is not a
					// station type, the target steps to the next entry. The display and the
					// periodic check then use that entry.
					if (targets[currentTarget].type != TargetType.station) { currentTarget++; }
					pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
					// The coroutine is started by name so that
					// StopCoroutine("Check_Target_Pereodicaly") at the top can stop it; Unity
					// stops coroutines by name only if they were started by name.
					StartCoroutine("Check_Target_Pereodicaly");
					signal_arrow_on_screen.Set_Train_to_Display(null);
				}
				else // оставляем таргет на вагоне и ставим его на поезд
				{
					// Otherwise the target stays on the wagon. set_target_to_freetrain runs before
					// the display update, which reads the same currentTarget.
					set_target_to_freetrain();
					pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
				}
				// If the train allows the door to open, the target-type selection window is shown
				// once a target has been chosen.
				if (train.allow_door_open) { select_target_type_window(); }
			}
		}

		// Runs after both branches, but the -10 sentinel or any other negative index skips it. For
		// a target whose type value is 8 and whose first wagon has collided, the arrow is pointed
		// at that wagon.
		if (currentTarget >= 0)
		{
			if (targets[currentTarget].type == 8)
			{
				if (targets[currentTarget].wagons_tc[0].collided == true)
				{
					signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Projects a world point through maincamera and compares it to the screen rectangle in pixels,
	/// with the edges counted as inside. Only x and y are compared; the depth value is not checked.
	/// </summary>
	private bool is_position_on_screen(Vector3 pos)
	{
		pos = maincamera.WorldToScreenPoint(pos);

		if (pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height) { return false; }
		return true;
	}

	/// <summary>
	/// Mission 1 tutorial covering door opening, acceleration, stopping, using the switch and three
	/// further stops. Each stage waits a fixed time, or until currentTarget reaches an index, or
	/// until the arrow's target_dist drops below a threshold.
	/// </summary>
	private IEnumerator mission_1_help()
	{
		StartCoroutine("horn_help");
		// An object named "tupik" must exist in the scene. Its position is the point the train
		// must approach later, within a squared distance of 35000.
		Transform blocker_to_check = GameObject.Find("tupik").GetComponent<Transform>();
		// One WaitForSeconds instance is reused for every poll instead of creating a new one on
		// each loop.
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		string buttonMessage = "";
		yield return check_period;
		// The greeting appears only on the first play. first_play is cleared so later runs of this
		// coroutine skip it.
		if (first_play)
		{
			first_play = false;
			yield return new WaitForSeconds(1);

			// Polls until Time.deltaTime is nonzero, so the greeting waits while game time is
			// stopped.
			while (Time.deltaTime == 0)
			{
				yield return check_period;
			}

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["greeting"], 1, 3, true);
			// The 3 + 1.5 s wait matches the 3 passed to the greeting call, plus a gap of 1.5 s.
			yield return new WaitForSeconds(3 + 1.5f);
		}
		{
			// The key hint is appended in guillemets after the localized text, for example "
			// (<press text> «C»)". It is reused for the close-door hint.
			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «C»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"] + buttonMessage, 0, 3, true);
			StartCoroutine(Highlight_Button("open_door"));
			yield return new WaitForSeconds(3.1f);

			// The close-door hint waits until currentTarget has reached 1.
			while (currentTarget < 1)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"] + buttonMessage, 0, 3, true);
			StartCoroutine(Highlight_Button("open_door"));
			yield return new WaitForSeconds(4);
		}
		{
			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «" + LocalDictionary.dictionary["message_uparrow"] + "»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotonextstation"] + buttonMessage, 0, 4, true);
			StartCoroutine(Highlight_Button("accelerate"));
			yield return new WaitForSeconds(5);
			// When the arrow's target_dist falls to 0.25 or less, the stop hint follows.
			while (signal_arrow_on_screen.target_dist > 0.25f)
			{
				yield return check_period;
			}
		}
		{
			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «" + LocalDictionary.dictionary["message_downarrow"] + "»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop"] + buttonMessage, 0, 3, true);
			StartCoroutine(Highlight_Button("stop"));

			// Loops until all three conditions hold: speed is exactly 0, the train is on a
			// station, and it is near the current target's station and path.
			while (train.speed != 0 || !pathanalizer.check_train_is_on_station() || !pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))
			{
				yield return check_period;
			}
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0, 3, true);
		while (currentTarget < 2)
		{
			yield return check_period;
		}
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
			// Using the squared distance avoids a square root. 35000 corresponds to about 187
			// units from the "tupik" object.
			while (Vector3.SqrMagnitude(train.averagePos - blocker_to_check.position) > 35000)
			{
				yield return check_period;
			}
		}
		{
			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «Z»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_switchswitch"] + buttonMessage, 0, 3, true);
			StartCoroutine(Highlight_Button("switch_switch"));
			yield return new WaitForSeconds(4);
			// From here the same approach, stop and advance pattern repeats for targets 3 and 4,
			// with a distance threshold of 0.3.
			while (signal_arrow_on_screen.target_dist > 0.3f)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
			while (currentTarget < 3)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
			yield return new WaitForSeconds(4);
			while (signal_arrow_on_screen.target_dist > 0.3f)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
			while (currentTarget < 4)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
			yield return new WaitForSeconds(4);
			while (signal_arrow_on_screen.target_dist > 0.3f)
			{
				yield return check_period;
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
		}
	}

	/// <summary>
	/// Mission 2 shows a single hint one second after starting the horn helper.
	/// </summary>
	private IEnumerator mission_2_help()
	{
		StartCoroutine("horn_help");
		yield return new WaitForSeconds(1);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usehighlightedstation"], 0, 4, true);
	}

	/// <summary>
	/// Mission 3 tutorial: reverse, drive to the wagons, couple, reverse back if needed, drive to
	/// the target siding, stop and uncouple. Each step waits on a train flag or on the arrow
	/// distance.
	/// </summary>
	private IEnumerator mission_3_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		string buttonMessage = "";
		yield return new WaitForSeconds(0.5f);

		{
			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «X»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"] + buttonMessage, 0, 4, true);
			StartCoroutine(Highlight_Button("reverse"));
			yield return new WaitForSeconds(4.1f);

			// Nothing moves on until train.reversed becomes true.
			while (!train.reversed)
			{
				yield return check_period;
			}

			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «" + LocalDictionary.dictionary["message_uparrow"] + "»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetwagons"] + buttonMessage, 0, 4, true);
			StartCoroutine(Highlight_Button("accelerate"));
			yield return new WaitForSeconds(7);

			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + buttonMessage, 0, 7, true);
			StartCoroutine(Highlight_Button("map"));

			yield return new WaitForSeconds(9);

			while (signal_arrow_on_screen.target_dist > 0.55f)
			{
				yield return check_period;
			}

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypathnearwagons"], 0, 3, true);
			yield return new WaitForSeconds(4);

			// Waits for the fixed station number 10 and path number 7 that this step requires.
			while (train.station_number_cur != 10 || train.station_path_number_cur != 7)
			{
				yield return check_period;
			}

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_pushwagonsandstop"], 0, 5, true);

			yield return new WaitForSeconds(5);

			// The connect hint appears only once connect_possibility_check returns true.
			while (!train.connect_possibility_check())
			{
				yield return check_period;
			}

			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «A»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connectwagons"] + buttonMessage, 0, 4, true);
			StartCoroutine(Highlight_Button("connect"));
			yield return new WaitForSeconds(4.1f);

			while (!train.connect_status)
			{
				yield return check_period;
			}

			// If the train is still reversed after coupling, another reverse hint is shown, and
			// the step waits until reversed is false.
			if (train.reversed)
			{
				buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «X»)";
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"] + buttonMessage, 0, 4, true);
				StartCoroutine(Highlight_Button("reverse"));
				yield return new WaitForSeconds(5.1f);
				while (train.reversed)
				{
					yield return check_period;
				}
			}

			yield return new WaitForSeconds(1);

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5, true);
			StartCoroutine(Highlight_Button("target"));
			yield return new WaitForSeconds(10);

			while (signal_arrow_on_screen.target_dist > 0.55f)
			{
				yield return check_period;
			}

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypath"], 0, 3, true);
			yield return new WaitForSeconds(4);

			// Waits until the train's current station and path both equal those of the current
			// target.
			while (targets[currentTarget].station != train.station_number_cur || targets[currentTarget].path != train.station_path_number_cur)
			{
				yield return check_period;
			}

			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopsiding"], 0, 3, true);
			yield return new WaitForSeconds(3); // если переключили стрелку

			// This is the same three-part stop test as in mission 1, applied to the siding of the
			// current target.
			while (train.speed != 0 || !pathanalizer.check_train_is_on_station() || !pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))
			{
				yield return check_period;
			}

			buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «Q»)";
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"] + buttonMessage, 0, 3, true);
			StartCoroutine(Highlight_Button("disconnect"));
		}
	}

	/// <summary>
	/// Mission 4 tutorial. On first play, the dummy train "D_r200red_v4_s4" has both speed_max_cur
	/// and speed_max lowered by 12 at difficulty 0 and by 6 at difficulty 1. Any other difficulty
	/// leaves it unchanged. Clearing first_play means this coroutine does not subtract again while
	/// the flag stays false.
	/// </summary>
	private IEnumerator mission_4_help()
	{
		if (first_play)
		{
			first_play = false;
			switch (difficulty)
			{
				case 0:
					// Each line looks up the object again with GameObject.Find. The object must be
					// present in the scene for these lines to run.
					GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max_cur - 12;
					GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max - 12;
					break;
				case 1:
					GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max_cur - 6;
					GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200red_v4_s4").GetComponent<DummyTrain>().speed_max - 6;
					break;
			}
		}

		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		// The second poll adds another 0.1 s before the first hint appears.
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_makepassengerload"], 0, 4, true);
		// The closing hint waits until currentTarget reaches 2.
		while (currentTarget < 2)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandfullgo"], 0, 4, true);
	}

	/// <summary>
	/// Mission 5 tutorial: drive to a fixed point and couple the train that the current target
	/// refers to, then head to repair. After currentTarget reaches 2, the coupling and repair hints
	/// repeat for a second train.
	/// </summary>
	private IEnumerator mission_5_help()
	{
		StartCoroutine("horn_help");
		string buttonMessage = "";
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		Vector3 pos = new Vector3(188, 0, -3673);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_goforwardtobridge"], 0, 4, true);
		// 100000 squared units is about 316 units from (188, 0, -3673).
		while (Vector3.SqrMagnitude(train.averagePos - pos) > 100000)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_takeoncoming"], 0, 4, true);
		while (signal_arrow_on_screen.target_dist > 0.3f)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttrain"], 0, 4, true);
		// Being coupled is not enough. train.freetrain must also be the FreeTrain component of the
		// current target's object, so coupling any other train keeps this loop waiting.
		while (!train.connect_status || train.freetrain != targets[currentTarget].gameobject.GetComponent<FreeTrain>())
		{
			yield return check_period;
		}
		// The reverse hint appears only when the train is not reversed. Unlike other steps, it
		// waits a fixed 5 s rather than for the state to change.
		if (!train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			yield return new WaitForSeconds(5);
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movetorepair"], 0, 4, true);
		// buttonMessage is built here and reused for both map hints later in this coroutine.
		buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
		yield return new WaitForSeconds(15);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + buttonMessage, 0, 5, true);
		yield return new WaitForSeconds(6);
		while (currentTarget < 2)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_returnaccident"], 0, 5, true);
		yield return new WaitForSeconds(6);
		// The threshold here is tighter, 0.2, than the 0.3 used for the first approach.
		while (signal_arrow_on_screen.target_dist > 0.2f)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttrain"], 0, 4, true);

		while (!train.connect_status || train.freetrain != targets[currentTarget].gameobject.GetComponent<FreeTrain>())
		{
			yield return check_period;
		}
		if (!train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			yield return new WaitForSeconds(5);
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movetorepair"], 0, 4, true);
		yield return new WaitForSeconds(5);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + buttonMessage, 0, 5, true);
	}

	/// <summary>
	/// Mission 6 tutorial. On first play, the dummy train "D_r200_v4_s2_crazy" has both speed
	/// values lowered by 8 at difficulty 0 and by 4 at difficulty 1. Only a distance check follows,
	/// then two timed hints.
	/// </summary>
	private IEnumerator mission_6_help()
	{
		if (first_play)
		{
			first_play = false;
			switch (difficulty)
			{
				case 0:
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur - 8;
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max - 8;
					break;
				case 1:
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur - 4;
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max - 4;
					break;
			}
		}

		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		Vector3 pos = new Vector3(1958, 0, -1543);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_goforward"], 0, 3, true);
		yield return new WaitForSeconds(7);
		// 120000 squared units is about 346 units from (1958, 0, -1543).
		while (Vector3.SqrMagnitude(train.averagePos - pos) > 120000)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_turnrightbridge"], 0, 3, true);
		yield return new WaitForSeconds(4);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_trystop"], 0, 5, true);
	}

	/// <summary>
	/// Mission 7 tutorial. It follows currentTarget from 1 up to 9 through coupling, three
	/// deliveries, uncoupling, picking up again and two more deliveries, inserting reverse hints
	/// whenever the train is reversed at those points.
	/// </summary>
	private IEnumerator mission_7_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		yield return new WaitForSeconds(1);

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connectwagonsnexttrack"], 0, 5, true);
		yield return new WaitForSeconds(5);
		while (currentTarget < 1)
		{
			yield return check_period;
		}
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed)
			{
				yield return check_period;
			}
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0, 4, true);
		yield return new WaitForSeconds(15);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5, true);
		yield return new WaitForSeconds(15);

		// Each approach wait also ends as soon as all_target_wagons_are_connected becomes false.
		// In that case the stop hint appears even if the target has not been reached.
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
		while (currentTarget < 2)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		yield return new WaitForSeconds(4);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
		while (currentTarget < 3)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		yield return new WaitForSeconds(4);
		// Two stages: at a distance of 0.7 the far-right-track hint appears, and at 0.4 the stop
		// hint follows.
		while (signal_arrow_on_screen.target_dist > 0.7f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_farrighttrack"], 0, 4, true);
		while (signal_arrow_on_screen.target_dist > 0.4f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
		while (currentTarget < 4)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"], 0, 4, true);
		// Uncoupling is expected to move currentTarget to 5, and choosing the next track moves it
		// to 6.
		while (currentTarget < 5)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_lefttrack"], 0, 5, true);
		yield return new WaitForSeconds(4);
		while (currentTarget < 6)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrain"], 0, 5, true);
		while (currentTarget < 7)
		{
			yield return check_period;
		}
		// Before the couple hint, the train must be unreversed. The hint waits until reversed is
		// false.
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed)
			{
				yield return check_period;
			}
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypathnearwagonsandcouple"], 0, 6, true);

		while (currentTarget < 8)
		{
			yield return check_period;
		}
		// The same reverse check runs again after coupling, before the trip to the next stop.
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed)
			{
				yield return check_period;
			}
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		yield return new WaitForSeconds(15);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5, true);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

		while (currentTarget < 9)
		{
			yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected)
		{
			yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);
	}

	/// <summary>
	/// Mission 8 shows one hint after 1 s. Unlike most missions, it does not start horn_help.
	/// </summary>
	private IEnumerator mission_8_help()
	{
		yield return new WaitForSeconds(1);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_findplacetohighspeed"], 0, 4, true);
	}

	/// <summary>
	/// After two polls, starts horn_help and mission_auto_help by name. Both keep running after
	/// this coroutine ends.
	/// </summary>
	private IEnumerator mission_9_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		yield return check_period;
		StartCoroutine("horn_help");
		StartCoroutine("mission_auto_help");
	}

	/// <summary>
	/// Mission 10 starts mission_auto_help. Once currentTarget reaches 1 and the train is not
	/// reversed, it waits fuel_check_delay and then highlights the path to station 22144.
	/// </summary>
	private IEnumerator mission_10_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		yield return check_period;

		StartCoroutine("mission_auto_help");

		while (currentTarget < 1)
		{
			// yield return null polls on every frame, rather than every 0.1 s as elsewhere in this
			// coroutine.
			yield return null;
		}
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed)
			{
				yield return check_period;
			}
		}
		yield return fuel_check_delay;
		// The station number 22144 and the other arguments are fixed for this mission. An empty
		// int array is passed as the last argument.
		pathanalizer.highlight_path_to_station(22144, 1, -1, Vector3.zero, new int[0]);
	}

	/// <summary>
	/// Same as mission 9, except horn_help starts before the two polls rather than after them.
	/// </summary>
	private IEnumerator mission_11_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		yield return check_period; // чтобы ловился экземпляр поезда по вертолёту
		yield return check_period;
		StartCoroutine("mission_auto_help");
	}
}
