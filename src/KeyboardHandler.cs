/*
 * Turns keyboard presses into the game's own joystick-style input events, sends some keys to
 * accessibility helpers, and stops Unity's UI submit from acting a second time. Update runs once
 * per frame. It resets the per-frame Enter flag, counts its timers down by Time.deltaTime, and
 * then gives the first matching key to one branch. Branches are checked in priority order: speech
 * keys, map browsing, the test menu, minigames, and finally the general key map. When Update sends
 * Enter itself, it sets BlockSubmitTimer and EnterConsumedThisFrame, and the Harmony prefixes on
 * Button.OnSubmit and Toggle.OnSubmit read these to refuse the native submit.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
	public class KeyboardHandler
	{
		/// <summary>
		/// Seconds left during which Update ignores further Enter presses; it is set to
		/// EnterCooldownDuration on each accepted Enter, so presses closer together than 0.3 s are
		/// dropped.
		/// </summary>
		private float _enterCooldown;

		private const float EnterCooldownDuration = 0.3f;

		/// <summary>
		/// Seconds during which the OnSubmit prefixes reject submits. Update sets it to 0.5 after
		/// sending Enter and counts it down each frame, so at 60 frames per second about 30 frames
		/// of native submit are blocked.
		/// </summary>
		internal static float BlockSubmitTimer;

		/// <summary>
		/// True from the moment Update sends Enter until the next Update clears it. A submit raised
		/// after Update within that frame is therefore refused by this flag alone.
		/// </summary>
		internal static bool EnterConsumedThisFrame;

		public KeyboardHandler()
		{
			// PatchAll with this type applies the attribute-marked prefixes below, so creating the
			// handler is what turns on the submit blocking.
			new HarmonyLib.Harmony("Richman11Accessibility.KeyboardHandler").PatchAll(typeof(KeyboardHandler));
			DebugLogger.Log(LogCategory.Handler, "KeyboardHandler", "initialized");
		}

		[HarmonyPatch(typeof(Button), "OnSubmit")]
		[HarmonyPrefix]
		private static bool Button_OnSubmit_Prefix(Button __instance)
		{
			string text = __instance.gameObject.name;
			string text2 = __instance.transform.parent?.name ?? "null";
			if (uGame.Instance != null && GameEntry.UI.IsOpen("uGame"))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Button.OnSubmit BLOCKED (battle): " + text + " (parent=" + text2 + ")");
				return false;
			}
			if (GameEntry.UI.IsOpen("uCardUse"))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Button.OnSubmit BLOCKED (uCardUse open): " + text + " (parent=" + text2 + ")");
				return false;
			}
			if (GameEntry.UI.IsOpen("uCode"))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Button.OnSubmit BLOCKED (uCode open): " + text + " (parent=" + text2 + ")");
				return false;
			}
			if (BlockSubmitTimer > 0f || EnterConsumedThisFrame)
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", $"[DIAG] Button.OnSubmit BLOCKED: {text} (parent={text2}) BlockSubmitTimer={BlockSubmitTimer:F3}");
				return false;
			}
			DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Button.OnSubmit ALLOWED: " + text + " (parent=" + text2 + ")");
			return true;
		}

		[HarmonyPatch(typeof(Toggle), "OnSubmit")]
		[HarmonyPrefix]
		private static bool Toggle_OnSubmit_Prefix(Toggle __instance)
		{
			bool num = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
			if (((BlockSubmitTimer > 0f || EnterConsumedThisFrame) || num))
			{
				string text = __instance.gameObject.name;
				string text2 = __instance.transform.parent?.name ?? "null";
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Toggle.OnSubmit BLOCKED: " + text + " (parent=" + text2 + ")");
				return false;
			}
			return true;
		}

		[HarmonyPatch(typeof(Button), "Press")]
		[HarmonyPrefix]
		private static void Button_Press_Prefix(Button __instance)
		{
			string text = __instance.gameObject.name;
			string text2 = __instance.transform.parent?.name ?? "null";
			DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Button.Press: " + text + " (parent=" + text2 + ")");
		}

		/// <summary>
		/// Must run once per frame for the timers to count down correctly, and does nothing until
		/// GameManager.Instance exists.
		/// </summary>
		public void Update()
		{
			if ((Object)(object)GameManager.Instance == null)
			{
				return;
			}

			// Speech keys are handled before any other handler
			if (Input.GetKeyDown(KeyCode.F1))
			{
				Tolk.RepeatHint();
				return;
			}
			if (Input.GetKeyDown(KeyCode.PageUp))
			{
				Tolk.HistoryUp();
				return;
			}
			if (Input.GetKeyDown(KeyCode.PageDown))
			{
				Tolk.HistoryDown();
				return;
			}

			// The speech keys above return before this point. On a frame with F1, PageUp or
			// PageDown, the Enter flag is not cleared and neither timer counts down.
			EnterConsumedThisFrame = false;
			if (_enterCooldown > 0f)
			{
				_enterCooldown -= Time.deltaTime;
			}
			if (BlockSubmitTimer > 0f)
			{
				BlockSubmitTimer -= Time.deltaTime;
			}
			// Every event sent below passes data index 0.
			int iDataIndex = 0;

			// While browsing, arrows, H, A, S, D, F, G and M drive the map cursor, with A to F
			// jumping to staff 1 to 4 and G to 0. The method returns whatever was pressed, so no
			// later branch sees a key until browsing ends.
			if (MapBrowseHandler.IsBrowseMode)
			{
				if (Input.GetKeyDown(KeyCode.RightArrow))
				{
					MapBrowseHandler.MoveForward();
				}
				else if (Input.GetKeyDown(KeyCode.LeftArrow))
				{
					MapBrowseHandler.MoveBack();
				}
				else if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					MapBrowseHandler.JunctionNavigate(-1);
				}
				else if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					MapBrowseHandler.JunctionNavigate(1);
				}
				else if (Input.GetKeyDown(KeyCode.H))
				{
					MapBrowseHandler.JumpToStart();
				}
				else if (Input.GetKeyDown(KeyCode.A))
				{
					MapBrowseHandler.JumpToStaff(1);
				}
				else if (Input.GetKeyDown(KeyCode.S))
				{
					MapBrowseHandler.JumpToStaff(2);
				}
				else if (Input.GetKeyDown(KeyCode.D))
				{
					MapBrowseHandler.JumpToStaff(3);
				}
				else if (Input.GetKeyDown(KeyCode.F))
				{
					MapBrowseHandler.JumpToStaff(4);
				}
				else if (Input.GetKeyDown(KeyCode.G))
				{
					MapBrowseHandler.JumpToStaff(0);
				}
				else if (Input.GetKeyDown(KeyCode.M))
				{
					MapBrowseHandler.Exit();
				}
				else
				{
					Input.GetKeyDown(KeyCode.Escape);
				}
				return;
			}

			// An open test menu takes arrows, Enter and Escape; any other key falls through to the
			// branches below.
			if (MiniTestHandler.IsMenuOpen)
			{
				if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					MiniTestHandler.Instance.NavigateUp();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					MiniTestHandler.Instance.NavigateDown();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					MiniTestHandler.Instance.Launch();
					return;
				}
				else if (Input.GetKeyDown(KeyCode.Escape))
				{
					MiniTestHandler.Instance.CloseMenu();
					return;
				}
			}

			// With uMinigame open, keys 1 to 3 go to MiniGame1Handler when it reports active,
			// otherwise to MiniGame4Handler. H goes to MiniGame4Handler. C is taken here only when
			// MiniGame1Handler is active; otherwise it reaches the general C mapping.
			if (GameEntry.UI.IsOpen("uMinigame"))
			{
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					if (MiniGame1Handler.IsActive())
					{
						MiniGame1Handler.HandleKey(KeyCode.Alpha1);
					}
					else
					{
						MiniGame4Handler.HandleKey(KeyCode.Alpha1);
					}
					return;
				}
				if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					if (MiniGame1Handler.IsActive())
					{
						MiniGame1Handler.HandleKey(KeyCode.Alpha2);
					}
					else
					{
						MiniGame4Handler.HandleKey(KeyCode.Alpha2);
					}
					return;
				}
				if (Input.GetKeyDown(KeyCode.Alpha3))
				{
					if (MiniGame1Handler.IsActive())
					{
						MiniGame1Handler.HandleKey(KeyCode.Alpha3);
					}
					else
					{
						MiniGame4Handler.HandleKey(KeyCode.Alpha3);
					}
					return;
				}
				if (Input.GetKeyDown(KeyCode.H))
				{
					MiniGame4Handler.HandleKey(KeyCode.H);
					return;
				}
				if (Input.GetKeyDown(KeyCode.C) && MiniGame1Handler.IsActive())
				{
					MiniGame1Handler.AnnouncePosition();
					return;
				}
			}

			// While MiniGame1Handler reports a running game, arrows go to it instead of becoming
			// scroll events.
			if (MiniGame1Handler.IsGameRunning())
			{
				if (Input.GetKeyDown(KeyCode.LeftArrow))
				{
					MiniGame1Handler.HandleArrowKey(KeyCode.LeftArrow);
					return;
				}
				if (Input.GetKeyDown(KeyCode.RightArrow))
				{
					MiniGame1Handler.HandleArrowKey(KeyCode.RightArrow);
					return;
				}
				if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					MiniGame1Handler.HandleArrowKey(KeyCode.UpArrow);
					return;
				}
				if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					MiniGame1Handler.HandleArrowKey(KeyCode.DownArrow);
					return;
				}
			}

			// General key map: the chain is if/else-if, so at most one of these keys is handled
			// per frame, checked in this order.
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "UpArrow -> Joy_ScrollTop");
				GameManager.Instance.Game_TouchEvent(eTouchType.BEGIN, pIsMobile: false, eJoyType.Joy_ScrollTop, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "DownArrow -> Joy_ScrollBottom");
				GameManager.Instance.Game_TouchEvent(eTouchType.END, pIsMobile: false, eJoyType.Joy_ScrollBottom, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				// For the owner of an online room with no popup open, left and right move the
				// player cursor through NavigateOnlineRoom instead of scrolling.
				if (GameEntry.UI.IsOpen("uRoomEdit") && IsOnlineRoomOwner() && !GameEntry.UI.IsOpen("uPopup"))
				{
					NavigateOnlineRoom(-1);
				}
				else
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "LeftArrow -> Joy_ScrollLeft");
					GameManager.Instance.Game_TouchEvent(eTouchType.BEGIN, pIsMobile: false, eJoyType.Joy_ScrollLeft, iDataIndex, 0f, 0f, 0);
				}
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				if (GameEntry.UI.IsOpen("uRoomEdit") && IsOnlineRoomOwner() && !GameEntry.UI.IsOpen("uPopup"))
				{
					NavigateOnlineRoom(1);
				}
				else
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "RightArrow -> Joy_ScrollRight");
					GameManager.Instance.Game_TouchEvent(eTouchType.BEGIN, pIsMobile: false, eJoyType.Joy_ScrollRight, iDataIndex, 0f, 0f, 0);
				}
			}
			else if (Input.GetKeyDown(KeyCode.Delete))
			{
				// Delete does nothing outside the online owner's room screen.
				if (GameEntry.UI.IsOpen("uRoomEdit") && IsOnlineRoomOwner())
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Delete -> TryKickCurrentPlayer");
					RoomEditHandler.TryKickCurrentPlayer();
				}
			}
			else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				// The cooldown and an open popup both drop the press before any state changes, so
				// neither one arms the submit block.
				if (_enterCooldown > 0f)
				{
					return;
				}
				if (PopupHandler.IsPopupOpen)
				{
					return;
				}
				_enterCooldown = EnterCooldownDuration;
				// Clearing the EventSystem selection leaves no object for the native submit to
				// target. The flag and the 0.5 s timer set below make the OnSubmit prefixes refuse
				// any submit that still arrives, so the focused button is not pressed again by the
				// native path.
				EventSystem current = EventSystem.current;
				string text = current?.currentSelectedGameObject?.name ?? "null";
				string text2 = current?.currentSelectedGameObject?.transform.parent?.name ?? "null";
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Enter pressed. EventSystem.selected=" + text + " (parent=" + text2 + ")");
				if (current != null && (Object)(object)current.currentSelectedGameObject != null)
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] Clearing EventSystem selection before Enter event");
					current.SetSelectedGameObject(null);
				}
				EnterConsumedThisFrame = true;
				BlockSubmitTimer = 0.5f;
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", $"[DIAG] Sending Game_TouchEvent Enter. BlockSubmitTimer={BlockSubmitTimer}");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_Enter, iDataIndex, 0f, 0f, 0);
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "[DIAG] After Game_TouchEvent. EventSystem.selected=" + (EventSystem.current?.currentSelectedGameObject?.name ?? "null"));
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Escape");
				// Inside the bank, Escape cancels an open popup directly, with uPopupGame taking
				// precedence over uPopup; everywhere else it becomes Joy_Fail.
				if (GameEntry.UI.IsOpen("uBank") && (GameEntry.UI.IsOpen("uPopupGame") || GameEntry.UI.IsOpen("uPopup")))
				{
					if (GameEntry.UI.IsOpen("uPopupGame") && uPopupGame.Instance != null)
					{
						uPopupGame.Instance.OnCancelClick();
					}
					else if (GameEntry.UI.IsOpen("uPopup") && uPopup.Instance != null)
					{
						uPopup.Instance.OnCancelClick();
					}
				}
				else
				{
					GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_Fail, iDataIndex, 0f, 0f, 0);
				}
			}
			else if (Input.GetKeyDown(KeyCode.Space))
			{
				if (GameEntry.UI.IsOpen("uMinigame"))
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Space -> eJoyType.Space (minigame)");
					GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Space, iDataIndex, 0f, 0f, 0);
				}
				else if ((Object)(object)uGame.Instance != null && GameEntry.UI.IsOpen("uGame") && !GameEntry.UI.IsOpen("uCardUse") && !GameEntry.UI.IsOpen("uPopupGame") && !GameEntry.UI.IsOpen("uPopup") && !GameEntry.UI.IsOpen("uGuide"))
				{
					// The dice are rolled directly only when all of these hold: no card is
					// selected (the private bSelectCard, read through Traverse), iNowSelectArrow
					// is below -1, and the current UI staff is at eStep_TurnHandDice. A missing
					// BattleMgr instance yields a null staff, and the press is ignored.
					BattleBaseInfo uIStaff = global::BattleMgr.Instance?.GetUIStaff();
					bool value = Traverse.Create((object)uGame.Instance).Field("bSelectCard").GetValue<bool>();
					if (!value && uGame.Instance.iNowSelectArrow < -1 && uIStaff != null && uIStaff.iStep == BattleBaseInfo.eStepType.eStep_TurnHandDice)
					{
						DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Space -> 直接掷骰子");
						uGame.Instance.CheckTouchEvent(eTouchType.CLICK, eJoyType.Joy_Enter, iDataIndex);
					}
					else
					{
						DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Space -> 忽略（条件不满足）");
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.Tab))
			{
				// Tab is checked in this order: grid announce mode during card grid selection,
				// then Joy_Tab in battle, then OnMenuClick(9) on the main menu. The main menu
				// instance is read from a private static field.
				if (CardUseHandler.IsGridSelectActive)
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Tab -> 切换格子朗读模式");
					CardUseHandler.CycleAnnounceMode();
				}
				else if ((Object)(object)uGame.Instance != null && GameEntry.UI.IsOpen("uGame"))
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Tab -> Joy_Tab (小地图)");
					GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_Tab, iDataIndex, 0f, 0f, 0);
				}
				else if (GameEntry.UI.IsOpen("uMain"))
				{
					uMain uMain2 = Traverse.Create(typeof(uMain)).Field("instance").GetValue<uMain>();
					if ((Object)(object)uMain2 != null)
					{
						DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Tab -> uMain settings panel");
						uMain2.OnMenuClick(9);
						ModAudio.Play("channel.ogg");
						Tolk.Output(Loc.Get("main_menu_tab"));
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.F))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "F -> Joy_Menu");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_Menu, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.G))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "G -> Joy_R (信息菜单)");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_R, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.X))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "X -> Joy_X");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_X, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.Q))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "Q -> Joy_L");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_L, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.E))
			{
				// Sends the same Joy_R event as G.
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "E -> Joy_R (标签切换/邀请)");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Joy_R, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.C))
			{
				// C becomes the Space joy event, the same one the minigame Space branch sends.
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "C -> Space (选择卡片)");
				GameManager.Instance.Game_TouchEvent(eTouchType.CLICK, pIsMobile: false, eJoyType.Space, iDataIndex, 0f, 0f, 0);
			}
			else if (Input.GetKeyDown(KeyCode.M))
			{
				// M toggles browse mode only on the battle screen.
				if ((Object)(object)uGame.Instance == null || !GameEntry.UI.IsOpen("uGame"))
				{
					return;
				}
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "M -> 地图浏览模式");
				if (MapBrowseHandler.IsBrowseMode)
				{
					MapBrowseHandler.Exit();
				}
				else
				{
					MapBrowseHandler.Enter();
				}
			}
			else if (Input.GetKeyDown(KeyCode.N))
			{
				// N, F10 and F11 act only when Main.DebugMode is set.
				if (Main.DebugMode)
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "N -> 迷你游戏测试菜单");
					MiniTestHandler.Instance?.ToggleMenu();
				}
			}
			else if (Input.GetKeyDown(KeyCode.F10))
			{
				if (Main.DebugMode)
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "F10 -> 测试打开银行");
					if ((object)global::BattleMgr.Instance != null)
					{
						BattleBaseInfo uIStaff2 = global::BattleMgr.Instance.GetUIStaff();
						if (uIStaff2 != null)
						{
							uBank.Instance.Open(3, uIStaff2);
						}
						else
						{
							Tolk.Output("无法打开银行：无当前玩家");
						}
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.F11))
			{
				if (Main.DebugMode)
				{
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "F11 -> 测试打开商店");
					if ((object)global::BattleMgr.Instance != null)
					{
						BattleBaseInfo uIStaff3 = global::BattleMgr.Instance.GetUIStaff();
						if (uIStaff3 != null)
						{
							// Builds a nine-entry shop list from the current staff's iShopCardBag
							// and iOrder.
							int[][] cardList = BattleMgr.Base.GetRandomShopList(uIStaff3.iShopCardBag, 9, uIStaff3.iOrder);
							uStore.Instance.Open(3, cardList);
						}
						else
						{
							Tolk.Output("无法打开商店：无当前玩家");
						}
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.V) && (Object)(object)uGame.Instance != null && GameEntry.UI.IsOpen("uGame"))
			{
				DebugLogger.Log(LogCategory.Input, "KeyboardHandler", "V -> 切换自动模式");
				// Sends Joy_Auto, then reads the private tog_Auto toggle and speaks whatever state
				// it shows after the event.
				uGame.Instance.CheckTouchEvent(eTouchType.END, eJoyType.Joy_Auto, iDataIndex);
				Toggle toggle = Traverse.Create((object)uGame.Instance).Field("tog_Auto").GetValue<Toggle>();
				if ((Object)(object)toggle != null)
				{
					string text3 = (toggle.isOn ? Loc.Get("auto_on") : Loc.Get("auto_off"));
					DebugLogger.Log(LogCategory.Input, "KeyboardHandler", text3);
					Tolk.Output(text3);
				}
			}
		}

		/// <summary>
		/// Treats the room as online only when RoomInfo.net is above zero, and then reads the room
		/// screen's private IsOwner field. With no room screen it returns false.
		/// </summary>
		private static bool IsOnlineRoomOwner()
		{
			if ((Object)(object)uRoomEdit.Instance == null)
			{
				return false;
			}
			if (PlayerManager.Instance.RoomInfo.net <= 0)
			{
				return false;
			}
			return Traverse.Create((object)uRoomEdit.Instance).Field("IsOwner").GetValue<bool>();
		}

		/// <summary>
		/// A negative OnlineNavIndex means no player is chosen yet, so the first press lands on
		/// index 0 whatever its direction. Later presses move by dir and clamp to the player array:
		/// with four slots, index 3 plus 1 gives 4, which clamps to 3, and slot 3 is announced
		/// again.
		/// </summary>
		private static void NavigateOnlineRoom(int dir)
		{
			if ((Object)(object)uRoomEdit.Instance == null)
			{
				return;
			}
			cRoomInfo roomInfo = PlayerManager.Instance.RoomInfo;
			int num = RoomEditHandler.OnlineNavIndex;
			if (num < 0)
			{
				num = 0;
			}
			else
			{
				num += dir;
			}
			num = Mathf.Clamp(num, 0, roomInfo.player.Length - 1);
			RoomEditHandler.OnlineNavIndex = num;
			DebugLogger.Log(LogCategory.Input, "KeyboardHandler", $"NavigateOnlineRoom: pos={num}");
			RoomEditHandler.AnnounceOnlinePlayer(num);
		}
	}
}
