using System;
using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The power-ups, the shops and the level's other parts, with the inspector values a designer would set: a power-up
	/// prefab and data row for each type the level data names, the throwing star, the DNA power shop's window in the
	/// level and on the map, the key tutorials' pictures, the ability tutorial's area, and the level parts
	/// "LevelParts/jumpBlocks_L2_1".."L2_7": a cart ride that ends in a portal pair, a moving platform, a speed area, a
	/// no-input area, the in-level shop, a row of power-ups and a stretch whose objects react when the ninja reaches them.
	/// </summary>
	static class PowerupsAndParts
	{
		static int Mask(params string[] names) => LayerMask.GetMask(names);

		/// <summary>Price in DNA and seconds of each power-up.</summary>
		static readonly (Powerup.PowerupType type, int cost, float duration)[] Powerups =
		{
			(Powerup.PowerupType.AcidShield, 10, 10), (Powerup.PowerupType.LighnShield, 10, 10), (Powerup.PowerupType.FireShield, 10, 10),
			(Powerup.PowerupType.SlowTime, 15, 6), (Powerup.PowerupType.InfJumps, 15, 8), (Powerup.PowerupType.FastRun, 5, 8),
			(Powerup.PowerupType.ExtraHeart, 20, 1), (Powerup.PowerupType.ItemMagnet, 10, 10), (Powerup.PowerupType.DamageShield, 15, 8),
			(Powerup.PowerupType.ThrowingStars, 15, 10),
		};

		public static void RegisterPrefabs()
		{
			foreach (var p in Powerups) EngineHost.Prefab("Powerups/" + p.type, go => PowerupPrefab(go, p.type));
			EngineHost.Prefab("ThrowingStar", go => { go.AddComponent<Rigidbody2D>(); go.With<CircleCollider2D>(c => { c.radius = 0.3f; c.isTrigger = true; }); });
			Part("L2_1", 50, CartRide);
			Part("L2_2", 30, Platform);
			Part("L2_3", 30, content => Area<SpeedArea>(content, "SpeedArea").speedInArea = 8f);
			Part("L2_4", 30, content => Area<NoInputArea>(content, "NoInputArea"));
			Part("L2_5", 40, Shop);
			Part("L2_6", 30, PowerupRow);
			Part("L2_7", 30, Reactions);
		}

		/// <summary>A power-up that falls where it is dropped and is taken by touching it.</summary>
		static void PowerupPrefab(GameObject go, Powerup.PowerupType type)
		{
			go.AddComponent<Rigidbody2D>().fixedAngle = true;
			go.rigidbody2D.gravityScale = 3f;
			go.Box(2f, 2f, true);
			Obj("Solid", go.transform).Box(0.4f, 0.4f);
			var powerup = go.AddComponent<Powerup>();
			powerup.type = type;
			powerup.visualObject = Obj("Visual", go.transform);
		}

		/// <summary>A level part as the first ones are built: its width on the root, its objects in the container.</summary>
		static void Part(string ending, float width, Action<GameObject> build) => EngineHost.Prefab("LevelParts/jumpBlocks_" + ending, go =>
		{
			var box = go.Layer("Ground").AddComponent<BoxCollider>();
			box.size = new Vector3(width, 1, 1);
			box.center = new Vector3(width / 2, 0, 0);
			build(Obj(GlobalStates.GameObjectString, go.transform));
		});

		static T Area<T>(GameObject content, string name, float x = 10, float width = 12) where T : InArea
		{
			var go = Obj(name, content.transform).At(x, 0);
			go.Box(width, 6f, true, 0, 3f);
			var area = go.AddComponent<T>();
			area.whatLayersToCollideWith = Mask("Character");
			return area;
		}

		/// <summary>A cart that the ninja runs into and rides against its front, and a portal pair that ends the ride.</summary>
		static void CartRide(GameObject content)
		{
			var cartGo = Obj("Cart", content.transform).At(4, 0.2f);
			var body = cartGo.AddComponent<Rigidbody2D>();
			body.fixedAngle = true;
			body.drag = 0.5f;
			cartGo.Box(4f, 3f, true, 0, 1.5f);
			Obj("CartFront", cartGo.transform).At(2.2f, 0).Box(0.4f, 1.5f, false, 0, 0.75f);
			var cart = cartGo.AddComponent<CartBehaviour>();
			cart.whatLayersToCollideWith = Mask("Character");
			cart.enginesOnOnlyWhenInside = true;
			cart.turnOfEngineWhenLeaving = true;
			cart.maxSpeed = 10f;
			cart.maxSpeedStrict = 12f;
			cart.forceToAdd = new Vector2(50f, 0f);
			cart.minAngle = -10f;
			cart.maxAngle = 10f;
			cart.speedAsCart = Obj("CartLantern", content.transform).At(4, 4).AddComponent<SameSpeedAsCart>();
			cart.speedAsCart.cart = body;
			var exit = Obj("PortalOut", content.transform).At(46, 0);
			Obj("PortalOutEffect", exit.transform).AddComponent<ParticleSystem>();
			var portalIn = Obj("PortalIn", content.transform).At(34, 0);
			portalIn.Box(1f, 6f, true, 0, 3f);
			Obj("PortalInEffect", portalIn.transform).AddComponent<ParticleSystem>();
			var portal = portalIn.AddComponent<Portal>();
			portal.whatLayersToCollideWith = Mask("Character", "CollectableRigid");
			portal.exitPortal = exit.transform;
			portal.exitOffset = new Vector2(2f, 1.2f);
			portal.setExitVelocity = true;
			portal.exitVelocity = new Vector2(6f, 2f);
			Obj("Placeholder", content.transform).At(34, 5).AddComponent<PlaceholderCollectable>();
		}

		/// <summary>A platform above the run that moves to and fro.</summary>
		static void Platform(GameObject content)
		{
			var go = Obj("MovingPlatform", content.transform).Layer("Ground").At(10, 4);
			go.Box(4f, 0.5f);
			var platform = go.AddComponent<MovingPlatform>();
			platform.directionSpeedX = 4f;
			platform.distanceX = 6f;
			platform.directionSpeedY = 0f;
			platform.distanceY = 0f;
		}

		/// <summary>The shop keeper (a fluffy) with two power-ups for DNA on a stand before it; the first visit gives some DNA.</summary>
		static void Shop(GameObject content)
		{
			var shopGo = Obj("Shop", content.transform);
			shopGo.Box(30f, 8f, true, 15f, 4f);
			// The spawner switches the shop on only once the camera's right edge is 5 units past its left end, ahead of its stand.
			shopGo.AddComponent<SpawnMetersFromCamera>().unityUnitsFromCamera = 5f;
			var shop = shopGo.AddComponent<ShopInLevel>();
			shop.whatLayersToCollideWith = Mask("Character");
			shop.shopID = 1;
			shop.giveDNAHereFirstTime = true;
			shop.giveDNAAmount = 5;
			shop.whatToSay = "Power-ups for DNA!";
			shop.textMeshWhatToSay = Obj("ShopKeeperSays", shopGo.transform).At(16, 5).AddComponent<TextMesh>();
			shop.stopHereAnchor = Obj("StopHere", shopGo.transform).At(12, 0).transform;
			var keeper = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Fluffies/Fluffy1"));
			keeper.name = "ShopKeeper";
			keeper.transform.SetParent(shopGo.transform, false);
			keeper.transform.localPosition = new Vector3(18, 0.5f, 0);
			shop.crabby = keeper.GetComponent<FluffyBehaviour>();
			shop.normalSpeechBubble = Obj("ShopSpeechBubble", shopGo.transform, false);
			shop.giveDNASpeechBubble = Obj("ShopGiftBubble", shopGo.transform, false);
			shop.solidDNAPrefab = Resources.Load<GameObject>("DNASolid");
			shop.powerups = new[]
			{
				new ShopInLevel.PowerupStoreData { powerupType = Powerup.PowerupType.InfJumps, durationSeconds = 10, price = 5 },
				new ShopInLevel.PowerupStoreData { powerupType = Powerup.PowerupType.DamageShield, durationSeconds = 10, price = 8 },
			};
			for (int i = 1; i <= 2; i++)
			{
				var slot = Obj("ShopPowerup" + i, shopGo.transform).At(13 + 2 * i, 3);
				slot.Box(1.5f, 1.5f, true);
				slot.AddComponent<BoxCollider>();
				var loader = slot.AddComponent<PowerupStoreLoader>();
				loader.button = slot.AddComponent<UIButton>();
				loader.priceLabel = Label("ShopPowerup" + i + "Price", slot.transform);
				loader.shopRibbon = Label("ShopPowerup" + i + "Ribbon", slot.transform, "SHOP").gameObject;
			}
		}

		/// <summary>Three spots for power-ups, filled from the level data.</summary>
		static void PowerupRow(GameObject content)
		{
			foreach (var x in new[] { 6, 15, 24 }) Obj("Placeholder", content.transform).At(x, 1).AddComponent<PlaceholderCollectable>();
		}

		/// <summary>
		/// Objects that react when the ninja reaches them: a switch that shows a bridge, and a trap whose trigger starts a
		/// windmill's animator, a swing's joint and a rock trap's animation, which throws the rock (the clip's event);
		/// the rock's dust follows the rock.
		/// </summary>
		static void Reactions(GameObject content)
		{
			var bridgeSwitch = Obj("BridgeSwitch", content.transform).At(3, 0);
			bridgeSwitch.Box(1f, 8f, true, 0, 4f);
			var activate = bridgeSwitch.AddComponent<ActivateGameObject>();
			activate.action = ActivateGameObject.Actions.Activate;
			activate.layersToReactWith = Mask("Character");
			activate.target = Obj("Bridge", bridgeSwitch.transform, false).Layer("Ground").At(20, 5);
			activate.target.Box(6f, 0.5f);

			var trap = Obj("TrapTrigger", content.transform).At(8, 0);
			trap.Box(1f, 8f, true, 0, 4f);
			var trigger = trap.AddComponent<TriggerAnimationOrJoint>();
			trigger.whatLayersToCollideWith = Mask("Character");
			var windmill = Obj("Windmill", trap.transform).At(10, 6).AddComponent<Animator>();
			windmill.enabled = false;
			trigger.animatorsToEnable = new[] { windmill };
			var swing = Obj("Swing", trap.transform).At(14, 7);
			swing.AddComponent<Rigidbody2D>().gravityScale = 0f;
			var joint = swing.AddComponent<HingeJoint2D>();
			joint.enabled = false;
			trigger.jointsToEnable = new Joint2D[] { joint };
			var rockTrap = Obj("RockTrap", trap.transform).At(16, 0);
			var animation = rockTrap.AddComponent<Animation>();
			animation.clip = new AnimationClip { name = "RockTrapOpens" };
			animation.clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "applyVelocityAndTorque" });
			animation.enabled = false;
			trigger.animationsToStart = new[] { animation };
			var rock = Obj("Rock", rockTrap.transform, false).At(0, 6);
			var rockBody = rock.AddComponent<Rigidbody2D>();
			rockBody.isKinematic = true;
			var force = rockTrap.AddComponent<ApplyForceAndTorqueFromFunction>();
			force.target = rockBody;
			force.turnOffIsKinematic = true;
			force.velocityToSet = new Vector2(-6f, 8f);
			force.torqueToSet = 50f;
			Obj("RockDust", rockTrap.transform).AddComponent<FollowObject>().target = rock.transform;
		}

		/// <summary>The level scene's part: the power-ups' data and prefabs, the shop window, the tutorials.</summary>
		public static void Level(LevelController controller)
		{
			var gui = controller.gui;
			gui.powerupsData.powerups = Powerups.Select(p => new PowerupsData.PowerupData
			{
				id = (int)p.type, type = p.type, costInDNA = p.cost, duration = p.duration,
				prefab = Resources.Load<GameObject>("Powerups/" + p.type), sprite = Resources.Load<Sprite>("Powerup" + p.type),
			}).ToArray();
			// The spawner's fields for the collectables "PU1".."PU10" are named after the types.
			foreach (var data in gui.powerupsData.powerups) typeof(Spawner).GetField(data.type + "Prefab").SetValue(controller.obstacleSpawner, data.prefab);
			controller.characterBehaviour.throwingStarPrefab = Resources.Load<GameObject>("ThrowingStar");
			gui.activePowerupSprite = Add<UI2DSprite>("ActivePowerup", gui.transform);
			gui.shopController = Shop(gui.transform, gui.simpleDialogsController = Dialog("Dialog", gui.transform));

			controller.goldKeyTutorial = Resources.Load<Sprite>("Tutorials/FirstGoldKey");
			controller.silverKeyTutorial = Resources.Load<Sprite>("Tutorials/FirstSilverKey");
			var ability = Obj("AbilityTutorialArea", null, false).At(15, 0);
			ability.Box(2f, 20f, true, 0, 10f);
			controller.abilityLevelBehaviour = ability.AddComponent<AbilityLevelBehaviour>();
			controller.abilityLevelBehaviour.whatLayersToCollideWith = Mask("Character");
		}

		/// <summary>The DNA power shop's window, hidden until it is opened, with two DNA packs the store sells; the store's refusals show in the scene's dialog.</summary>
		static ShopController Shop(Transform parent, SimpleDialogsController dialog, ShopController shop = null)
		{
			shop ??= Add<ShopController>("DNAShop", parent);
			var window = shop.window ??= Obj("DNAShopWindow", shop.transform);
			window.name = "DNAShopWindow";
			Label("DNAShopTitle", window.transform, "DNA POWER SHOP");
			shop.dnaStashLabel ??= Label("DNAShopStash", window.transform);
			shop.dnaStashLabel.name = "DNAShopStash";
			shop.dnaStashLabel.transform.SetParent(window.transform, false);
			shop.packs = new[] { ("DNAPack1", "dna_pack_100", 100, "$0.99"), ("DNAPack2", "dna_pack_500", 500, "$3.99") }.Select(p => new ShopController.DNAPack
			{
				productId = p.Item2, dna = p.Item3, price = p.Item4, dnaLabel = Label(p.Item1 + "DNA", window.transform),
				priceLabel = Label(p.Item1 + "Price", window.transform), buyButton = Button(p.Item1 + "BuyButton", window.transform, null, null),
			}).ToArray();
			shop.dialogController = dialog;
			Button("DNAShopExitButton", window.transform, shop, "exitButtonClicked");
			window.SetActive(false);
			return shop;
		}

		/// <summary>The map's part: the button that opens the DNA power shop, and the shop's window.</summary>
		public static void Map(LevelMapGUI gui)
		{
			Shop(gui.transform, gui.dialogController, gui.shopController);
			Button("DNAShopButton", gui.transform.parent, gui, "dnaPowerShopButtonClicked");
		}
	}
}
