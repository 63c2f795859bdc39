using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    void Update()
    {
        if (keyboard_input_enabled)
        {
            keyDown = Input.GetButtonDown("SwitchTrack");
            if (keyDown && Time.timeScale!=0)
                Switch_switch();//перевести переключатель при помощи клавиатуру

            keyDown = Input.GetButtonDown("Horn");
            if (keyDown && Time.timeScale != 0)
                horn(0);//нажать на гудок с клавиатуры

            keyDown = Input.GetButton("Horn");
            if (keyDown && Time.timeScale != 0)
                horn(1);//нажать на гудок с клавиатуры

            keyDown = Input.GetButtonUp("Horn");
            if (keyDown && Time.timeScale != 0)
                horn(2);//нажать на гудок с клавиатуры


            keyDown = Input.GetButtonUp("Reverse");
            if (keyDown && Time.timeScale != 0)
                Reverse();//перевести тягу вперед-назад с клавиатуры

            keyDown = Input.GetButtonUp("Opendoors");
            if (keyDown && Time.timeScale != 0)
                Open_Door();//открыть двери с клавиатуры

            keyDown = Input.GetButtonUp("Couple");
            if (keyDown && Time.timeScale != 0)
                connect();//сцепка при помощи клавиатуры

            keyDown = Input.GetButtonUp("Decouple");
            if (keyDown && Time.timeScale != 0)
                disconnect();//расцепка при помощи клавиатуры

            keyDown = Input.GetButtonUp("Pause");
            if (keyDown && !savePanel.activeSelf)
                Pause();//Пауза - включить\выключить при помощи клавиатуры

            keyDown = Input.GetButtonUp("Restart");
            if (keyDown && !savePanel.activeSelf)
                Restart();//рестарт уровня при помощи клавиатуры

            keyDown = Input.GetButtonDown("CameraPosition");
            if (keyDown && Time.timeScale != 0)
                switchcamerapoint();//переключение точки камеры при помощи клавиатуры

            keyDown = Input.GetButtonDown("CameraView");
            if (keyDown && Time.timeScale != 0)
                switchcamera();//Переключение камеры в основном интерфейсе при помощи клавиатуры

            keyDown = Input.GetButtonDown("Map");
            if (keyDown && !pause)
                minimap(false, false);//Переключить интерфейс между режимами карты и основного интерфейса при помощи клавиатуры

            keyDown = Input.GetButtonDown("Crane");
            if (keyDown && Time.timeScale != 0)
                Repair();//переключить ремонтный режим при помощи клавиатуры

            keyDown = Input.GetButtonDown("Messages");
            if (keyDown && !pause)
                messages();//демонстрация сообщений при помощи клавиатуры

            keyDown = Input.GetButtonDown("Headlights");
            if (keyDown && !pause && night_mode_value>0)
                Headlight();//демонстрация гОловного света при помощи клавиатуры

            keyDown = Input.GetButtonDown("Insidelights");
            if (keyDown && !pause && night_mode_value>0)
                InsideLight();//демонстрация света внутри при помощи клавиатуры

            keyDown = Input.GetButtonDown("AllPower");
            if (keyDown && !pause && allowAllPower)
                AllPower();//Включить все электроприборы при помощи клавиатуры

            keyDown = Input.GetButtonDown("Snowplow");
            if (keyDown && Time.timeScale != 0 && train.contains_snowplow_wagon)
                SnowPlow(0); //включить режим снегоочистителя

            keyDown = Input.GetButton("Snowplow");
            if (keyDown && Time.timeScale != 0 && train.contains_snowplow_wagon)
                SnowPlow(1); //включить режим снегоочистителя

            keyDown = Input.GetButtonUp("Snowplow");
            if (keyDown && Time.timeScale != 0 && train.contains_snowplow_wagon)
                SnowPlow(2); //выключить режим снегоочистителя

            //панель выбора типа вагонов
            keyDown = Input.GetButtonUp("PathIncrement");
            if (keyDown && Time.timeScale != 0 && type_set_interface.gameObject.activeSelf)
                set_wagon_type(+1); //сменить тип вагонов

            keyDown = Input.GetButtonUp("PathDecrement");
            if (keyDown && Time.timeScale != 0 && type_set_interface.gameObject.activeSelf)
                set_wagon_type(-1);//сменить тип вагонов

            keyDown = Input.GetButtonDown("Horizontal");
            if (keyDown)
            {
                horizontalKey = Input.GetAxis("Horizontal");

                // Near a turntable (within 70 units of the rotation switch), left/right turns the
                // table instead. horizontalKey is zeroed so the switch checks below are skipped.
                if (level_with_rotation_switch && Vector3.Distance(train.pos, rotation_switch.RS.transform.position)<70)
                {
                    if (horizontalKey > 0)
                        rotation_switch.RS.Rotate_To_Next_Line_Start(1); //повернуть поворотную стрелку по и против часовой стрелки
                    if (horizontalKey < 0)
                        rotation_switch.RS.Rotate_To_Next_Line_Start(-1); //повернуть поворотную стрелку по и против часовой стрелки
                    horizontalKey = 0;
                }

                // The four checks map the pressed arrow to the side the switch branches to.
                // Switch_switch only runs when the switch is not already pointing that way.
                // Example: side 1, state 0, right arrow flips it; a second right press does
                // nothing.
                if (horizontalKey > 0 && pathanalizer.switch_side_last==1 && pathanalizer.switch_info[0] == 0)
                    Switch_switch();//перевести переключатель при помощи клавиатуру

                if (horizontalKey < 0 && pathanalizer.switch_side_last == 1 && pathanalizer.switch_info[0] == 1)
                    Switch_switch();//перевести переключатель при помощи клавиатуру

                if (horizontalKey < 0 && pathanalizer.switch_side_last != 1 && pathanalizer.switch_info[0] == 0)
                    Switch_switch();//перевести переключатель при помощи клавиатуру

                if (horizontalKey > 0 && pathanalizer.switch_side_last != 1 && pathanalizer.switch_info[0] == 1)
                    Switch_switch();//перевести переключатель при помощи клавиатуру
            }

            verticalKey = Input.GetAxis("Vertical");
            // Holding up raises traction by 2 per second. Releasing it zeroes traction once, so
            // touch GO control is not overwritten on frames when no key is held.
            if (verticalKey > 0)
            {
                train.engine_force_mult += Time.deltaTime * 2;
                verticalWasPressed = true;
            }
            else
            {
                if (verticalWasPressed)
                {
                    train.engine_force_mult = 0;
                    verticalWasPressed = false;
                }
            }

            // The down axis maps directly onto braking. Example: axis -0.5 gives brake 0.5; no key
            // gives 0, which also clears brake set by the STOP button on the next frame.
            train.brake_force_mult = verticalKey < 0 ? -verticalKey : 0;

            ray = camera.ScreenPointToRay(Input.mousePosition);
            //масштабирование на любом управлении (миникарта или основное)
            if (Input.mouseScrollDelta.y!=0)
            {
                if (minimap_enabled)
                {
                    ray = camera.ScreenPointToRay(Input.mousePosition);
                    // Only interface layers within 21 units are hit. If nothing is hit, hit keeps
                    // its previous value, so the zoom point may come from an earlier ray.
                    Physics.Raycast(ray, out hit, 21, mask);

                    zoompoint = camera.WorldToViewportPoint(hit.point); //переводим координаты курсора с координат мира в координаты экрана
                    camMinimap.zoom_mem(zoompoint);
                    if (minimap_follow_train_status)
                        camMinimap.zoom(-Input.mouseScrollDelta.y * 200f);
                    else
                        camMinimap.zoom_to_point(-Input.mouseScrollDelta.y * 200f);
                    map_zoom_was_used = true;
                }
                else
                {
                    cameracontrol.setcamparams(0f, 0f, -Input.mouseScrollDelta.y*2, true, false);
                }
            }

            //проверка текущего положения мыши на объекте
            if (Input.GetMouseButtonDown(0))//если зажата ЛМБ
            {
            
                //выбираем элемент интерфейса
                if (Physics.Raycast(ray, out hit, 21, mask))
                {
                
                    switch (hit.transform.name)
                    {
                        case "Panel_transparent_interface":
                            // Pressing on a panel resets the long-press timer and the drag origin
                            // used for click/long-press detection.
                            touchtime = 0;//обнуляем время
                            touchpointlast = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            touchpointstart = touchpointlast;//копируем значение для проверки разницы в тач фпоинтах
                            break;
                        case "Panel_Minimap":
                            touchtime = 0;//обнуляем время
                            touchpointlast = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            touchpointstart = touchpointlast;//копируем значение для проверки разницы в тач фпоинтах
                            break;
                        case "Image_HORN":
                            horn(0);
                            break;
                        case "Image_SNOWBLADE":
                            touchpointlast = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            touchpointstart = touchpointlast;//копируем значение для проверки разницы в тач фпоинтах
                            SnowPlow(0);
                            break;
                        default:
                            break;
                    }
                }
            }

            if (Input.GetMouseButtonDown(1))//если зажата ПМБ
            {

                //выбираем элемент интерфейса
                if (Physics.Raycast(ray, out hit, 21, mask))
                {
                    switch (hit.transform.name)
                    {
                        case "Panel_transparent_interface":
                            touchpointlast2 = camera.WorldToViewportPoint(hit.point);//переводим позицию курсора в мировых координатах в позицию в координатах курсора
                            break;
                        case "Panel_Minimap":
                            touchpointlast2 = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            camMinimap.zoom_mem(touchpointlast2); 
                            break;
                        default:
                            break;
                    }
                }
            }

            if (Input.GetMouseButton(1))//если удерживается ПМБ
            {
                //выбираем элемент интерфейса
                if (Physics.Raycast(ray, out hit, 21, mask))
                {
                    switch (hit.transform.name)
                    {
                        case "Panel_transparent_interface":
                            touchpoint2 = camera.WorldToViewportPoint(hit.point);//переводим позицию курсора в мировых координатах в позицию в координатах курсора
                            cameracontrol.setcamparams(0f, 0f, (touchpoint2.y - touchpointlast2.y) * 20, true, false); //высчитываем изменение позиции курсора и осуществляем зум камеры основного вида
                            touchpointlast2 = touchpoint2;//запоминаем текущую позицию курсора
                            break;
                        case "Panel_Minimap":
                            if (minimap_follow_train_status)
                                minimap_follow_train();
                            touchpoint2 = camera.WorldToViewportPoint(hit.point);//переводим позицию курсора в мировых координатах в позицию в координатах курсора
                            camMinimap.zoom_to_point((touchpoint2.y - touchpointlast2.y) * 5000); //высчитываем изменение позиции курсора и осуществляем зум камеры карты
                            map_zoom_was_used = true;
                            touchpointlast2 = touchpoint2;//запоминаем текущую позицию курсора
                            break;
                        default:
                            break;
                    }
                }
            }

            if (Input.GetMouseButton(0))//если удерживается ЛМБ
            {
                //выбираем элемент интерфейса
                if (Physics.Raycast(ray, out hit, 21, mask)) 
                {
                    switch (hit.transform.name)
                    {
                        case "Image_GO":
                            train.engine_force_mult += Time.deltaTime * 2;// поезд едет вперед: усиление тяги
                            train.brake_force_mult = 0;//поезд едет вперед: ослабление тормоза
                            break;
                        case "Image_STOP":
                            train.brake_force_mult = 1;//торможение: усиление тормоза
                            train.engine_force_mult = 0;//торможение: ослабление тяги
                            break;
                        case "Image_HORN":
                            horn(1);
                            break;
                        case "Image_SNOWBLADE":
                            SnowPlow(1);
                            break;
                        case "Panel_transparent_interface":
                            touchpoint = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            touchtime += Time.deltaTime;
                            //если разница между первоначальным касанием экрана и касанием в текущий момент мениьше значения и прошло 0.5с - ищем какая кнопка активна
                            if ((touchpoint - touchpointstart).sqrMagnitude < 0.00001f && touchtime>0.5f)
                            {
                                ray = maincamera.ScreenPointToRay(Input.mousePosition);

                                // ~mask hits everything except the interface layers, so the ray
                                // reaches train objects in the world behind the panels.
                                if (Physics.Raycast(ray, out hit,500, ~mask))
                                {
                                    click_train_long();
                                    // NaN fails both time tests until the next press resets it,
                                    // so the press fires once and its release is no short click.
                                    touchtime = float.NaN;
                                }
                            }
                            // Horizontal drag is scaled by 4 and vertical by 200. The scales
                            // differ because they drive different camera parameters.
                            cameracontrol.setcamparams((touchpointlast.x - touchpoint.x) * 4, (touchpointlast.y - touchpoint.y) * 200, 0f, true, false); //высчитываем изменение позиции курсора и осуществляем движение камеры по поезду
                            touchpointlast = touchpoint;//запоминаем текущую позицию курсора
                            break;
                        case "Panel_Minimap":
                            if (minimap_follow_train_status)
                                minimap_follow_train();
                            touchpoint = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            // Unscaled, as the map pauses the game.
                            touchtime += Time.unscaledDeltaTime;
                            //если разница между первоначальным касанием экрана и касанием в текущий момент мениьше значения и прошло 0.5с - ищем какая кнопка активна
                            if ((touchpoint - touchpointstart).sqrMagnitude < 0.00001f && touchtime > 0.5f)
                            {
                                ray = Minimapcamera.ScreenPointToRay(Input.mousePosition);

                                if (Physics.Raycast(ray, out hit, 800, ~mask))
                                {
                                    click_train_long();
                                    // NaN fails both time tests until the next press resets it,
                                    // so the press fires once and its release is no short click.
                                    touchtime = float.NaN;
                                }
                            }
                            camMinimap.move(touchpointlast - touchpoint);//высчитываем изменение позиции курсора и осуществляем движение камеры карты по поезду
                            touchpointlast = touchpoint;//запоминаем текущую позицию курсора
                            break;
                        default:
                            break;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))//если НЕ удерживается ЛМБ
            {
                //выбираем элемент интерфейса
                if (Physics.Raycast(ray, out hit, 21, mask))
                {
                    switch (hit.transform.name)
                    {
                        case "Image_GO": //выключаем тягу
                            train.engine_force_mult = 0;
                            break;
                        case "Image_STOP": //выключаем тормоз
                            train.brake_force_mult = 0;
                            break;
                        case "Image_SWITCH":
                            Switch_switch();
                            break;
                        case "Panel_transparent_interface":
                            touchpoint = camera.WorldToViewportPoint(hit.point); //переводим координаты касания с координат мира в координаты экрана
                            // A short click is the same tiny-movement test, but released before
                            // 0.5 s. This keeps it distinct from a long press and from a drag.
                            if ((touchpoint - touchpointstart).sqrMagnitude < 0.00001f && touchtime<0.5f)//если разница между первоначальным касанием экрана и касанием в текущий момент мениьше значения и время меньше чем 0.5с - ищем какая кнопка активна
                            {
                                ray = maincamera.ScreenPointToRay(Input.mousePosition);
                                if (Physics.Raycast(ray, out hit, 500, ~mask))//выбираем точку на кликабельных объектов
                                {
                                    click_train();//запускаем функцию клика по кнопкам
                                }
                            }
                            break;
                        case "Panel_Minimap":
                            touchpoint = camera.WorldToViewportPoint(hit.point);//переводим координаты касания с координат мира в координаты экрана
                            if ((touchpoint - touchpointstart).sqrMagnitude < 0.00001f && touchtime < 0.5f)//если разница между первоначальным касанием экрана и касанием в текущий момент мениьше значения и время меньше чем 0.5с - ищем какая кнопка активна
                            {
                                ray = Minimapcamera.ScreenPointToRay(Input.mousePosition);
                                if (Physics.Raycast(ray, out hit, 800, ~mask))
                                {
                                    click_train();//запускаем функцию клика по кнопкам
                                }
                            }
                            break;
                        case "Image_RESTART"://нажата кнопка рестарта
                            Restart();
                            break;
                        case "Image_OPEN_DOOR"://нажата кнопка открыть двери
                            Open_Door();
                            break;
                        case "Image_CONNECT"://нажата кнопка состыковки
                            connect();
                            break;
                        case "Image_DISCONNECT"://нажата кнопка расстыковки
                            disconnect();
                            break;
                        case "Image_REVERSE"://нажата кнопка реверса
                            Reverse();
                            break;
                        case "Image_HORN"://нажата кнопка гудка
                            horn(2);
                            break;
                        case "Image_SNOWBLADE"://нажата кнопка снегоочистителя
                            SnowPlow(2);
                            break;
                        case "Image_PAUSE"://нажата кнопка паузы 
                            Pause();
                            break;
                        case "Image_MENU"://нажата кнопка выхода в меню
                            Menu();
                            break;
                        case "Image_FXSOUND"://нажата кнопка выключения\включения шумов
                            FXSound();
                            break;
                        case "Image_MUSIC"://нажата кнопка выключения\включения музыки
                            Music();
                            break;
                        case "Image_SAVE"://нажата кнопка сохранения игры
                            Save();
                            break;
                        case "Image_CRANE_MODE"://нажата кнопка ремонтного режима
                            Crane_mode();
                            break;
                        case "Image_SETTINGS"://открытие меню настроек
                            settings();
                            break;
                        case "Image_HEADLIGHT"://выключение\включение головных огней поезда
                            Headlight();
                            break;
                        case "Image_INSIDELIGHT"://выключение\включение освещения внутри поезда
                            InsideLight();
                            break;
                        case "Image_ALL_POWER"://подача напряжения во все вагоны состава
                            AllPower();
                            break;
                        case "Image_CAMERA_v2"://нажата кнопка взгляда левого или правого
                            switchcamera();
                            break;
                        case "Image_CAMERA_POINT"://нажата кнопка перевода точки обзора
                            switchcamerapoint();
                            break;
                        case "Image_SIGNAL"://нажата кнопка помощника для следования по семафорам
                            move_interface_signal();
                            break;
                        case "Image_MESSAGES"://нажата кнопка сообщений на линии
                            messages();
                            break;
                        case "Image_MAP_OFF":
                        case "Image_MAP"://нажата кнопка открытия\закрытия карты
                        case "Image_MAP_ON":
                            minimap(false, false);
                            break;
                        case "Image_FOLLOW_TRAIN":
                            minimap_follow_train();//переключение режима следования камеры за поездом на карте
                            break;
                        case "Image_CRANE":
                            Repair();
                            break;
                        case "Image_SWITCH_ROTATION":
                            if (rotation_switch.RS is null)
                                break;
                            // The upper half of the button (hit above y -5.6) rotates one way and
                            // the lower half the other. The same split is used for the wagon type
                            // button.
                            if (hit.point.y > -5.6f)
                                rotation_switch.RS.Rotate_To_Next_Line_Start(1); //повернуть поворотную стрелку по и против часовой стрелки
                            else
                                rotation_switch.RS.Rotate_To_Next_Line_Start(-1); //повернуть поворотную стрелку по и против часовой стрелки
                            break;
                        case "Image_TYPE_SWITCH":
                            // Wagon type buttons react only when sortType is 1.
                            if (sortType == 1)
                            {
                                if (hit.point.y > -5.6f)
                                    set_wagon_type(1); //сменить тип вагонов
                                else
                                    set_wagon_type(-1);//сменить тип вагонов
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }


        //проверка положения стрелки и вычисление семафоров, управляемых ею

        block_point_to_check = train.block_point_to_check;
        block_point_to_check_increment = train.block_point_to_check_increment;

        // Recompute the signal points only when the current switch, its position or the block
        // point being checked has changed. Setting last_block_point_to_check to -1
        // (force_refresh_semaphore_line) forces this on the next frame.
        if (pathanalizer.cur_switch != last_switch || (pathanalizer.cur_switch == last_switch && last_switch_state != switch_info[0]) || block_point_to_check!= last_block_point_to_check)
        {
            pathanalizer.find_next_2_block_point(block_point_to_check, block_point_to_check_increment, out point1, out point2, out point3, out point4);
            last_switch = pathanalizer.cur_switch;
            last_block_point_to_check = block_point_to_check;
            last_switch_state = switch_info[0];
            // The train's next block point is moved to point1 only while the train stands in the
            // block that holds the current switch. Elsewhere it keeps its own value.
            if (points_block[train.cur] == switch_block[pathanalizer.switch_num])
                train.set_next_block_point(point1);
        }

        block = points_block[point1];
        path = points_path[point1];
        // Both tables are offset by +2. A free block and a free path must therefore each read -1
        // to give status 0 (green); any other sum gives red.
        status = blocks[block] + paths[path] + 2;
        // An entrance blocker index of 255 means the point has no station blocker. Otherwise a
        // blocker that reports true for this train adds one to the status and makes it red.
        if (entrance_blocker[point1] != 255 && pathanalizer.stationBlockers[entrance_blocker[point1]].CheckBlockerState(train.train_id))
            status++;
        // Same offset for reservations. A sum above 0 means the block or the path is reserved by
        // someone.
        status_reserve = blocks_reserve[block] + paths_reserve[path] + 2;
        status_switch_next_path_reserve = -1;
        //проверка на положение переключения\неопределённость следующего маршрута ветки\резерв ветки
        if (points_block[train.next_block_point]== switch_block[pathanalizer.switch_num] && switch_info[0] == 1 && switch_info[5] != -1)
        {
            // A free branch path, reading -1, adds 0, so status is unchanged. Any other value
            // turns the light red.
            status += paths[switch_info[5]]+1;
            status_switch_next_path_reserve = paths_reserve[switch_info[5]];
        }


        // The light is recalculated only on a change, so the sprite swap and alert sound are not
        // repeated every frame.
        if (laststatus != status || laststatus_reserve!= status_reserve || laststatus_switch_next_path_reserve != status_switch_next_path_reserve)
        {
            reserved = 0;
            // By C# precedence this is (reserved by someone AND block not ours AND path not ours)
            // OR any branch reservation. A branch reservation of 0 or more counts as reserved even
            // if this train holds it.
            if (status_reserve > 0 && blocks_reserve[block] != train.train_id && paths_reserve[path] != train.train_id || status_switch_next_path_reserve > -1)
                reserved = 1;
            if (status > 0 || reserved > 0)
            {
                if (cur_image.sprite != red_sprite)
                {
                    cur_image.sprite = red_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, red_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_red, 1);
                }
            }
            else
            {
                // Clearing this makes the yellow check below fire again on its next evaluation if
                // the block after next is still busy.
                last_next_block_status = false;
                if (cur_image.sprite != green_sprite)
                {
                    cur_image.sprite = green_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, green_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_green, 1);
                }
            }   
            laststatus = status;
            laststatus_reserve = status_reserve;
            laststatus_switch_next_path_reserve = status_switch_next_path_reserve;
        }
        next_block_status = pathanalizer.checkoccupation_and_reservation(point2, train.train_id);

        // Yellow can only override green, never red. It is re-evaluated only when the occupancy of
        // the block after next (point2) flips.
        if (cur_image.sprite != red_sprite && last_next_block_status != next_block_status)
        {
            if (next_block_status)
            {
                if (cur_image.sprite != yellow_sprite)
                {
                    cur_image.sprite = yellow_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, yellow_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_yellow, 1);
                }
            }
            else
            {
                if (cur_image.sprite != green_sprite)
                {
                    cur_image.sprite = green_sprite;
                    semaphore_line_mat.SetColor(tintcolorID, green_color);
                    audiomanager.Play_UI_Sound(audiomanager.alert_green, 1);
                }
            }
            last_next_block_status = next_block_status;
        }

        if (lastpoint3 != point3)
        {
            // The on-track signal line is placed at point3 and aimed at point4. lastpoint3 = -1
            // (force_refresh_semaphore_line_position) forces a re-placement.
            semaphore_line_trans.position = points[point3];
            semaphore_line_trans.LookAt(points[point4]);
            lastpoint3 = point3;
        }

        //проверяется состояние двери, для смены параметра
        if (door_anim != train.door_anim)
        {
            door_anim = train.door_anim;
            door1rect.localPosition = Vector3.Lerp(door1startpos, door1endpos, door_anim);
            door2rect.localPosition = Vector3.Lerp(door2startpos, door2endpos, door_anim);

            // The door lamp alpha follows the door animation: 0 closed, 1 fully open.
            door_status_color.a = door_anim;
            door_status_lamp.color = door_status_color;
        }


        //если режим ремонта изменился - отображается на лампочке изменение цвета
        if (repair_mode != train.repair_mode)
        {
            repair_mode = train.repair_mode;
            crane_status_lamp_color.a = repair_mode;
            crane_image_lamp.color = crane_status_lamp_color;
            // After a collision the crash brake keeps its current value. Otherwise it scales with
            // how far repair mode is engaged.
            if (!train.train_collided)
                train.crash_brake_force = train.brake_force * train.repair_mode;
        }

        //если режим снегоочистки изменился - отображается на лампочке изменение цвета
        if (snowplow_mode != train.snowplow_mode)
        {
            snowplow_mode = train.snowplow_mode;
            snowplow_status_lamp_color.a = snowplow_mode;
            snowplow_image_lamp.color = snowplow_status_lamp_color;
        }


        //обработка значения времени в минутах и секундах
        timerDouble += Time.deltaTime*timeMult;
        timer = (float)timerDouble;

        //обработка начислений очков
        score += train.speed * train.speed * Time.deltaTime * 0.00005f * timeMult;
        
        //проигрывание добавленных очков
        if(score_add!=0)
        {
            // Pending bonus points are counted in at one point per frame so the display rolls. A
            // negative bonus stops at zero score and discards the rest.
            if (score_add >0)
            {
                score++;
                score_add--;
            }
            if (score_add < 0)
            {
                if (score >= 1)
                {
                    score--;
                    score_add++;
                }
                else
                {
                    score = 0;
                    score_add = 0;
                }
            }
        }

        timerMinutes = (int)Mathf.Floor(timer / 60);
        // Example: 125.7 s shows 02:05. The minutes string is rebuilt only when minutes change.
        timerSeconds = (int)Mathf.Floor(timer % 60);

        if (timerMinutes != timerMinutesLast || timerSeconds != timerSecondsLast)
        {
            if (timerMinutes != timerMinutesLast)
            {
                timerMinutesString = timerMinutes.ToString("00");
            }
            timerSecondsString = timerSeconds.ToString("00");

            txt_time.text = timerMinutesString + ":" + timerSecondsString;
            timerMinutesLast = timerMinutes;
            timerSecondsLast = timerSeconds;
        }

        //обработака изменения скорости
        currentSpeed = (int)(train.speed * 1.8f);

        if (currentSpeed != currentSpeedLast)
        {
            txt_speed.text = currentSpeed.ToString("000");
            currentSpeedLast = currentSpeed;
        }

        scoreInt = (int)score;

        if (scoreInt != scoreIntLast)
        {
            // The text is redrawn only when the whole-number score changes. "00000" rounds, so it
            // may show one more than scoreInt.
            txt_score.text = score.ToString("00000");
            scoreIntLast = scoreInt;
        }
    }

    public void force_refresh_semaphore_line()
    {
        last_block_point_to_check = -1;
    }

    public void force_refresh_semaphore_line_position()
    {
        lastpoint3 = -1;
    }

    //метод для еобновление переменных для всех скриптов по переключению поезда заново
    private void Switch_main_train_everywhere()
    {
        last_train_id = train.train_id;
        cameracontrol.train = train;
        objgen.maintrain = train;
        pathanalizer.train = train;
        audiomanager.maintrain = train;
        audiomanager.Smitch_Main_Train_Sound();
        signal_arrow_on_screen.maintrain = train;
        set_controls_for_train_type();

        // An open settings panel is toggled (closed) on train change.
        if (settings_parent.activeSelf)
            settings();
    }

    private void set_controls_for_train_type ()
    {
        
        // Controls are reset for the new train. Door, fuel, snowplow and crane widgets are shown
        // only if the train has them, along with their colliders so hidden buttons cannot be
        // clicked.
        open_door_progress.fillAmount = 0;
        repair_parent.SetActive(false);
        if (train.allow_door_open)
        {
            cur_door_image.gameObject.SetActive(true);
            cur_door_image.GetComponent<BoxCollider>().enabled = true;
            door_status_lamp.enabled = true;
            door_1_image.enabled = true;
            door_2_image.enabled = true;
            if (train.doors_status)
            {
                StopCoroutine("Check_Open_Door_Pereodicaly");
                StartCoroutine("Check_Open_Door_Pereodicaly");
            }
            // -1 never equals a real animation value, so the door widgets are redrawn on the next
            // Update.
            door_anim = -1;

            if (free_hunt_mode && keyboard_input_enabled)
            {
                // currentTarget -10 together with a coupled train, or a train that cannot couple,
                // shows the passenger message once. A coupled train with a target other than type
                // 10 opens the wagon type window after 0.5 s.
                if ((currentTarget == -10 && train.connect_status) || !train.allow_connection)
                {
                    if (!door_message_ones)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehuntpass"], 0, 5, true);
                        door_message_ones = true;
                    }
                }
                else if (train.connect_status && currentTarget>= 0 && targets[currentTarget].type != TargetType.train_switch)
                    Invoke("select_target_type_window", 0.5f);
            }
        }
        else
        {
            cur_door_image.gameObject.SetActive(false);
            cur_door_image.GetComponent<BoxCollider>().enabled = false;
            door_status_lamp.enabled = false;
            door_1_image.enabled = false;
            door_2_image.enabled = false;
            StopCoroutine("Passenger_Load_Progress");
            StopCoroutine("Check_Open_Door_Pereodicaly");
            // A train without doors must not keep door state from before.
            train.doors_status = false;
            train.doors_moving = false;
        }

        if (train.is_electric)
        {
            fuel_parent.SetActive(false);

            StopCoroutine("train_fuel_coroutine");
            fuel_coroutine_running = false;
        }
        else
        {

            fuel_parent.SetActive(true);
            // Fuel is shown as a fraction of starting fuel; below 0.2 it turns to the warning
            // colour. fuel_start must be non-zero.
            fuel_slider.value = train.fuel / train.fuel_start;
            fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
            if (!fuel_coroutine_running)
            {
                StartCoroutine("train_fuel_coroutine");
            }
        }

        if (train.contains_snowplow_wagon)
        {
            snowplow_image.gameObject.SetActive(true);
            snowplow_image.GetComponent<BoxCollider>().enabled = true;
            snowplow_image_lamp.enabled = true;
        }
        else
        {
            snowplow_image.gameObject.SetActive(false);
            snowplow_image.GetComponent<BoxCollider>().enabled = false;
            snowplow_image_lamp.enabled = false;
        }

        if (train.contains_repair_wagon)
        {
            crane_image.gameObject.SetActive(true);
            crane_image.GetComponent<BoxCollider>().enabled = true;
            crane_image_lamp.enabled = true;
            // The repair path is highlighted only when repair mode is fully on, and hidden when
            // fully off. In between, it is left as it was.
            if (train.repair_mode >0.999f)
                pathanalizer.highlight_repair_path();
            if (train.repair_mode <0.001f)
                pathanalizer.highlight_repair_path_hide();
        }
            
        else
        {
            crane_image.gameObject.SetActive(false);
            crane_image.GetComponent<BoxCollider>().enabled = false;
            crane_image_lamp.enabled = false;
            pathanalizer.highlight_repair_path_hide();
        }

        if (!train.allow_door_open)
        {
            if (train.insidelight_status)
                train.insidelight_status = false;
        }

        if (free_hunt_mode)
        {
            if (train.contains_broken_wheels_wagon)
            {
                if (!checkSpeedPereodicaly_running)
                {
                    StartCoroutine(Check_Speed_Pereodicaly());
                }

                // The wheel-break sound plays only when the speed limit was not already visible,
                // so switching trains does not repeat it.
                if (!speed_limit.gameObject.activeInHierarchy)
                {
                    int broken_wheels_wagon_num = train.GetBrokenWheelsWagon();
                    if(broken_wheels_wagon_num>=0)
                        audiomanager.Play_Positional_Sound_Parented_by_Type(audiomanager.wheels_break, train.wagon_tc[broken_wheels_wagon_num].gameObject, 600f);
                }
                StartCoroutine(ShowSpeedLimit(true));
               
            }
            else
            {
                if (speed_limit.gameObject.activeInHierarchy)
                {
                    
                    StartCoroutine(ShowSpeedLimit(false));
                }
            }
        }

    }
}
