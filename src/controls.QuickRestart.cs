/*
 * Resets a level in place without reloading the scene, and keeps the wagon type-selection overlay
 * positioned over the wagon at the train's disconnect point. restart_after_ads schedules
 * quick_restart only outside freeplay and after the current train has collided. quick_restart then
 * stops its own coroutines, restarts every subsystem and train, clears counters and running flags,
 * and starts the needed loops again. It also sets inverted_index_wagon_need_recalculate, so the
 * next set_sort_type_controller_opacity call scans the wagons again before choosing which wagon to
 * label.
 */
using UnityEngine.UI;
using UnityEngine;
using Newtonsoft.Json;
using System;
using UnityEngine.SceneManagement;

public partial class controls : MonoBehaviour, IDataPersistence
{
	public void set_sort_type_controller_opacity(float opacity)
	{
		sort_type_color.a = opacity;
		sort_type_image.color = sort_type_color;
		type_set_interface.alpha = opacity;
		// Opacities below 0.001 count as hidden. The objects are switched off only while they are
		// active, so repeated zero calls do no extra work.
		if (opacity < 0.001f)
		{
			if (sort_type_image.gameObject.activeSelf)
			{
				sort_type_image.gameObject.SetActive(false);
				type_set_interface.gameObject.SetActive(false);
			}
		}
		else
		{
			Vector2 screenPos;

			// The result is cached across calls. The scan runs only while the flag is set, and
			// quick_restart sets it. It checks the wagons from freetrain_start_index up to
			// Real_wagon_count and stops at the first one that belongs to the mirror free train.
			if (inverted_index_wagon_need_recalculate)
			{
				inverted_index_wagon = false;
				for (int i = train.freetrain_start_index; i < train.Real_wagon_count; i++)
				{
					if (train.wagon_tc[i].train_id == train.freetrainMirror.train_id)
					{
						inverted_index_wagon = true;
						break;
					}
				}
				inverted_index_wagon_need_recalculate = false;
			}

			if (inverted_index_wagon)
			{
				// When that wagon is found, the index moves back by one: disconnect_index 3 gives
				// wagon 2, and disconnect_index 0 gives -1, which is clamped to 0.
				typeIndex = train.disconnect_index - 1;
				if (typeIndex < 0) typeIndex = 0;
			}
			else
			{
				typeIndex = train.disconnect_index;
			}

			// The label is assigned only when its text differs from the type name of the chosen
			// wagon.
			if (text_type.text != typeString[train.wagon_tc[typeIndex].userType])
			{
				text_type.text = typeString[train.wagon_tc[typeIndex].userType];
			}

			// Takes the midpoint of the wagon's two positions, raised by one unit, because the up
			// vector is halved along with the sum. For example, (0,0,0) and (4,0,0) give (2,1,0).
			screenPos = RectTransformUtility.WorldToScreenPoint(maincamera, (train.wagon_pos[typeIndex] + train.wagon_pos_2[typeIndex] + Vector3.up * 2.0f) * 0.5f);
			// Converts screen pixels to canvas units, then subtracts half the canvas size so the
			// position is measured from the canvas centre instead of the bottom-left corner.
			type_set_interface_rect.anchoredPosition = screenPos / canvas.scaleFactor - canvasRect.sizeDelta * 0.5f;

			if (!type_set_interface.gameObject.activeSelf)
			{
				type_set_interface.gameObject.SetActive(true);
				sort_type_image.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Returns true as soon as an enabled car with another id lies within a squared distance of 90,
	/// about 9.49 units. The car with the given id is always skipped.
	/// </summary>
	public bool CheckIfOtherCarNear(int car_id, Vector3 pos)
	{
		bool res = false;
		for (int i = 0; i < cars.Length; i++)
		{
			if (cars[i].car_id != car_id)
			{
				if (Vector3.SqrMagnitude(cars[i].pos - pos) < 90f)
				{
					if (cars[i].CheckCarEnabled())
					{
						res = true;
						break;
					}
				}
			}
		}
		return res;
	}

	public void restart_after_ads()
	{
		if (!freeplay)
			if (train.train_collided)
				Invoke("quick_restart", 0.01f);
	}

	/// <summary>
	/// Called by name through Invoke, so renaming this method breaks restart_after_ads.
	/// </summary>
	private void quick_restart()
	{
		if (pause) Pause();
		timeMult = 1.0f;
		touchtime = 0;
		loadedFromSave = false;
		speed_limit.gameObject.SetActive(false);
		dialog_panel.SetActive(false);
		dialog_interface.alpha = 0f;
		dialog_interface_box_collider.enabled = false;
		dialog_interface.interactable = false;
		mission_failed = false;
		messages_status_lamp_color.a = 0;
		messages_lamp.color = messages_status_lamp_color;
		// Forces the next overlay update to scan the wagon order again, because the trains are
		// rebuilt below.
		inverted_index_wagon_need_recalculate = true;

		set_rotation_switch_controller_opacity(0f);
		if (level_with_rotation_switch) rotation_switch.RS.restart();
		if (level_with_sort_type_control) set_sort_type_controller_opacity(0f);
		pathanalizer.restart();

		// Stops this component's loops. The *_running flags are cleared further down, which lets
		// those loops start again.
		StopAllCoroutines();

		if (level_with_sorting_hill) braker.BR.restart();

		ScreenMessages.SM.Start();
		Messages.MES.restart();
		if (TrainChecker.TC != null) TrainChecker.TC.restart();
		if (Snowdrifts.SD != null) Snowdrifts.SD.Restart();
		if(RoadPaths.RP != null)
		{
			RoadPaths.RP.restart();
			for (int i = 0; i < cars.Length; i++)
			{
				cars[i].StopAllCoroutines();
				cars[i].Start();
			}
		}

		last_clicked_wagon_for_repair = null;

		CrashCollidersManager.CCM.Restart();

		// Looks for the first object named "train" whose MainTrain is the base train. If its
		// MainTrain is disabled, it becomes the current train again, and its references are
		// switched everywhere before its components restart.
		for (int i = 0; i < trains.Length; i++)
		{
			if (trains[i].name == "train")
			{
				if (trains[i].GetComponent<MainTrain>().base_train)
				{
					if (trains[i].GetComponent<MainTrain>().enabled == false)
					{
						train = trains[i].GetComponent<MainTrain>();
						train.connect_status = false;
						Switch_main_train_everywhere();
					}
					trains[i].GetComponent<MainTrain>().StopAllCoroutines();
					trains[i].GetComponent<MainTrain>().Start();
					trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
					trains[i].GetComponent<FreeTrain>().Start();
					break;
				}
			}
		}

		// Restarts every other train. Objects holding a MainTrain restart both components unless
		// they are the base train, which was handled above. Other objects restart only a
		// DummyTrain, or failing that a FreeTrain.
		for (int i = 0; i < trains.Length; i++)
		{
			if (trains[i].GetComponent<MainTrain>() != null)
			{
				if (trains[i].GetComponent<MainTrain>().base_train == false)
				{
					trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
					trains[i].GetComponent<FreeTrain>().Start();
					trains[i].GetComponent<MainTrain>().StopAllCoroutines();
					trains[i].GetComponent<MainTrain>().Start();
				}
			}
			else if (trains[i].GetComponent<DummyTrain>() != null)
			{
				trains[i].GetComponent<DummyTrain>().StopAllCoroutines();
				trains[i].GetComponent<DummyTrain>().Start();
			}
			else if (trains[i].GetComponent<FreeTrain>() != null)
			{
				trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
				trains[i].GetComponent<FreeTrain>().Start();
			}
		}

		for (int i = 0; i < freetrainpool.Length; i++)
		{
			freetrainpool[i].StopAllCoroutines();
			freetrainpool[i].Start();
		}

		fuel_coroutine_running = false;
		// Electric trains keep their slider unchanged. Otherwise the fill is the fuel ratio: 15 of
		// 100 gives 0.15, which is below 0.2 and so shows the warning colour.
		if (!train.is_electric)
		{
			fuel_slider.value = train.fuel / train.fuel_start;
			fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
		}
		recover_parent.SetActive(false);
		repair_parent.SetActive(false);
		cameracontrol.set_camera_point_from_mem();

		for (int i = 0; i < smoke_diesel_dummy.Length; i++) smoke_diesel_dummy[i].restart();
		for (int i = 0; i < smoke_diesel.Length; i++) smoke_diesel[i].restart();
		disconnect_indicator.gameObject.SetActive(false);
		cleaner.SetActive(false);
		Crash_FX.FX.restart();
		cameracontrol.Start();
		GameObject.Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>().restart();
		disablefarobjects.restart();

		if(freeplay)
		{
			SavePointsPref();
		}

		timer = 0;
		timerDouble = 0;
		score = 0;
		score_add = 0;
		scoreLoad = 0;
		currentTarget = 0;
		last_switch = -1;
		last_block_point_to_check = -1;
		last_switch_state = -1;
		horned_before_target = false;
		horned_before_go = false;
		connect_status_last = false;
		check_target_pereodicaly_running = false;
		check_sorting_hill_target_pereodicaly_running = false;
		check_not_fully_complete_sorting_targets_running = false;
		set_target_to_freetrain_unsorted_running = false;
		generate_random_sorting_task_running = false;
		generate_random_passenger_task_running = false;
		generate_random_task_running = false;
		target_path_reserved = false;
		all_target_wagons_are_connected = false;
		calculateAllPower_running = false;
		breakdown_coroutine_running = false;
		check_snow_pereodicaly_for_clean_running = false;
		breakWheelsOnBrake_running = false;
		checkSpeedPereodicaly_running = false;
		reversed_last_time = -1f;

		// A completeTime of -100 and a reference of -1 leave every target marked as not completed
		// and not linked to a free-train wagon.
		for (int i = 0; i < targets.Length; i++)
		{
			targets[i].completeTime = -100f;
			targets[i].wagonForFreetrainReference = -1;
		}

		set_shock_info(0f);
		open_door_progress.fillAmount = 0f;
		door_anim = -1f;

		verticalWasPressed = false;
		animate_camera_angle_by_key_coroutine = false;
		Animate_follow_train_running = false;
		// Chooses the minimap camera delegate. Following mode also resets the minimap position
		// first.
		if (minimap_follow_train_status == true)
		{
			camMinimap.minimap_reset_pos();
			camMinimap.minimap_camera_position = new CameraMinimap.delegate_minimap_camera_position(camMinimap.minimap_camera_position_to_follow_main_train);
		}
		else
		{
			camMinimap.minimap_camera_position = new CameraMinimap.delegate_minimap_camera_position(camMinimap.minimap_camera_position_to_free);
		}

		freetrain_temp = null;

		targetNumSave = -1;
		// The accident check is started by name, so it is stopped by name before the target setup
		// below starts it again for a coupling target.
		StopCoroutine("Check_Target_Pereodicaly_For_Accident");
		Set_Target_Train_at_Start();
		set_controls_for_train_type();
		lastmessagetime = -100;

		// Started after the running flags and target setup have been reset, so the power check
		// begins from the new state.
		StartCoroutine(train_power_check_coroutine());

		locomotive_indicator.gameObject.SetActive(false);

		if (missionProgress != null)
		{
			missionProgress.Start();
		}
		// Mission levels start a help coroutine whose name is built from the level name, and they
		// make every highlight image fully transparent white.
		if (Full_level_name.Contains("mission"))
		{
			focus_image.enabled = false;
			StartCoroutine(Full_level_name + "_help");
			hl_color = new Color(1f, 1f, 1f, 0f);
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
		}

		// These loops run again only when their settings ask for them: sediment mode 1, night mode
		// 3, or breakdowns enabled.
		if (sediment_mode_value == 1) StartCoroutine(SedimentControl());
		

		if (night_mode_value == 3)
			StartCoroutine(TimeOfTheDayCoroutine());

		if (train_breakdown) StartCoroutine(Breakdown_Coroutine());
		insidelight_lamp.gameObject.SetActive(false);
		headlight_lamp.gameObject.SetActive(false);
		// Clears the train count and the secondary engine sound index, then stops that sound so no
		// engine audio carries over from before the restart.
		realMainTrainCount = 0;
		soundSecondaryEngineIndex = -1;
		audiomanager.Stop_Main_Train_Sound_Secondary();
	}
}
