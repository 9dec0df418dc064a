/*
 * Builds the Zenject bindings for the scene: a LocalDataService at SavePath, config objects loaded
 * from JSON in the Data folder beside the executable, three storages, many plain singletons, and
 * the scene's views found in the hierarchy. Before any binding it increments GAME_STARTED_COUNT
 * and saves it, so each launch is counted once. Types bound NonLazy are created when the container
 * starts, which lets their constructors subscribe to signals; all other bindings are created on
 * first resolve. GameScene.Load must create the views before the context runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Acme.Analytics;
using Acme.Cloud.DataService;
using Acme.Cloud.DataService.Interfaces;
using Acme.Gui.Controllers;
using Acme.Gui.Signals;
using Acme.Localization.Controllers;
using Acme.Merchant;
using Adrvertise;
using Construct.Controllers;
using Construct.Replace.Signals;
using Containers;
using Containers.Controllers;
using Containers.Models;
using DefaultNamespace;
using DefaultNamespace.ModernShop.ShopInCraft;
using DefaultNamespace.Survival.StopTraining;
using Dublons.Signals;
using InteractableInterface.Signals;
using ItemsPurchase;
using ItemsPurchase.Signals;
using Observer;
using Other;
using Plugins.Extensions.Acme.Market.Controllers;
using Quests;
using Quests.Signals;
using Save;
using Statistics;
using Statistics.Signals;
using Survival;
using Survival.Controllers;
using Survival.Drag;
using Survival.Drawers;
using Survival.GlobalMap.MapView.MapComplex;
using Survival.Models;
using Survival.Scales;
using Survival.Scales.DataBase;
using Survival.Signals;
using Survival.SpecialOfferModul;
using Survival.Views.Panels;
using Survival.Views.UIPanels;
using Survival.Views.UIView;
using Survival.Widgets;
using Survival.Windows;
using Survival.Windows.Panels;
using Things.Models;
using Zenject;

namespace Installers
{
    public class GameInstaller : MonoInstaller
    {
        private const int BELT_SIZE = 5;
        private const int EQUIPMENT_SIZE = 4;

        /// <summary>
        /// IncludeFields lets public fields in the config models be read; the enum converter lets
        /// the JSON give enum values as names.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Set by GameScene.Load before the context runs; InstallBindings uses it as the save
        /// location.
        /// </summary>
        public string SavePath;

        public override void InstallBindings()
        {
            var dataService = new LocalDataService(SavePath);
            var started = SpecialOfferStarter.GAME_STARTED_COUNT;
            // A missing key counts as 0, so the first launch stores 1 and the next stores 2.
            dataService.SetInt(started, (dataService.Has(started) ? dataService.GetInt(started) : 0) + 1);
            dataService.Save();
            Container.Bind<IDataService>().FromInstance(dataService);

            var items = Load<Items>("items.json");
            var settings = Load<ExtendableBackpackSettings>("storages.json");
            var factory = new ContainersFactory();
            Container.Bind<Items>().FromInstance(items);
            Container.Bind<ExtendableBackpackSettings>().FromInstance(settings);
            Container.Bind<ContainersFactory>().FromInstance(factory);
            Container.Bind<PlayerLevels>().FromInstance(Load<PlayerLevels>("levels.json"));
            Container.Bind<IAPsDataBase>().FromInstance(Load<IAPsDataBase>("iaps.json"));
            Container.Bind<HealthRegenerationSettings>().FromInstance(Load<HealthRegenerationSettings>("health.json"));
            // ChristmasGifts takes Items so that each gift ThingType can be looked up as an item.
            Container.Bind<ChristmasGifts>().FromInstance(new ChristmasGifts(items, Load<List<ThingType>>("gifts.json")));
            Container.Bind<LocalizationManager>().FromInstance(new LocalizationManager(DataPath("strings.json")));
            // The backpack starts at the size of the first "Backpack" step in storages.json.
            Container.Bind<IStorage>().WithId("backpack").FromInstance(factory.Create("backpack", settings.Steps["Backpack"][0].Size));
            // These storages are bound with ids, so consumers must inject them with the same id
            // strings.
            Container.Bind<IStorage>().WithId("belt").FromInstance(factory.Create("belt", BELT_SIZE));
            Container.Bind<IStorage>().WithId("equipment").FromInstance(factory.Create("equipment", EQUIPMENT_SIZE));
            Container.Bind<Survival.Scales.Interfaces.ICharacteristicManager>().To<CharacteristicManager>();

            // Each type gets one shared instance, created on first resolve.
            Single(typeof(AnalyticsManager), typeof(AnalyticsRaft), typeof(AdvertiseShow), typeof(MarketProxy),
                typeof(WindowsController), typeof(OnBack),
                typeof(AddExpirience), typeof(AddItem), typeof(AddItemGroup), typeof(InventoryNext), typeof(BackpackClose),
                typeof(ScreenStateChange), typeof(OnBackFull), typeof(FindConstructionPlace), typeof(CraftBuilding),
                typeof(RecipeSelect), typeof(RecipeStudyInProgress), typeof(PutInPlayer), typeof(EventMessage),
                typeof(EndGameTimer), typeof(QuestStepStart), typeof(QuestSignals), typeof(StatisticsInc), typeof(TryRemoveItems),
                typeof(UpdateInterfaceTree), typeof(ReplaceSignals), typeof(DublonSubtract), typeof(DublonDelayedSubtract),
                typeof(DublonAdd), typeof(DublonSignals),
                typeof(SaveGameManager), typeof(PlayerManager), typeof(StackContainer), typeof(SelectionManager),
                typeof(StationManager), typeof(LevelUpManager), typeof(Builder), typeof(ObserverManager), typeof(PlayerStatus),
                typeof(MapPanelManager), typeof(ShopInCraftManager), typeof(HudBeltManager), typeof(InventoryInfoManagerNEW),
                typeof(DragInventoryManagerExtendable), typeof(SpecialOfferIconManager),
                typeof(SpecialOfferStarter.Transitions), typeof(SpecialOfferManager.Transitions),
                typeof(StopTrainingManager.Transitions), typeof(ExpirienceManager.Transitions),
                typeof(CraftStudiedInfoManager.Transitions), typeof(ChestManagerExtendable.Transitions),
                typeof(ChristmasManager.Transitions), typeof(NotEnoughSpacePopupManager.Transitions),
                typeof(ChestManagerExtendable), typeof(ChristmasManager), typeof(NotEnoughSpacePopupManager),
                typeof(YesNoPopupManager), typeof(VideoOrDublonsPopupManager), typeof(ExtendStoragePopupManager),
                typeof(AlertPopupManager), typeof(PurchaseDonePopupManager), typeof(SandboxWindowManager));

            // BindInterfacesAndSelfTo also registers GameTimer as ITickable, so Zenject calls its
            // Tick every frame.
            Container.BindInterfacesAndSelfTo<GameTimer>().AsSingle();
            Container.BindInterfacesAndSelfTo<CraftStudiedInfoManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<CraftingStudiedManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SpecialOfferManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ExpirienceManager>().AsSingle().NonLazy();
            foreach (var type in new[] { typeof(SpecialOfferStarter), typeof(StopTrainingManager), typeof(QuestManager),
                         typeof(DublonWallet), typeof(InventoryObserver), typeof(StatisticsManager), typeof(ItemsPurchaseManager) })
            {
                // NonLazy creates these at startup so their constructors subscribe to signals;
                // without it, for example, DublonSubtract would have no listener until something
                // resolved DublonWallet.
                Container.Bind(type).AsSingle().NonLazy();
            }

            foreach (var type in new[] { typeof(UISpecialOffer), typeof(UISpecialOfferIcon), typeof(UICraftStudiedInfoPanel),
                         typeof(UIChestPanelExtendable), typeof(UIChristmasPanel), typeof(UIHudStatusBar), typeof(UINotEnoughSpacePopup),
                         typeof(UIYesNoPopup), typeof(UIVideoOrDublonsPopup), typeof(UIExtendStoragePopup), typeof(UIAlertPopup),
                         typeof(UIPurchaseDonePopup), typeof(UISandboxWindow), typeof(UICraftingStudied), typeof(UIDragItem),
                         typeof(Loading), typeof(Movement), typeof(FishingDrawer) })
            {
                // FromComponentInHierarchy finds an existing component in the scene, so each of
                // these views must already exist when the context runs.
                Container.Bind(type).FromComponentInHierarchy().AsSingle();
            }
        }

        private void Single(params Type[] types)
        {
            foreach (var type in types)
            {
                Container.Bind(type).AsSingle();
            }
        }

        /// <summary>
        /// Config files are read from a Data folder under the executable's directory.
        /// </summary>
        private static string DataPath(string file)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", file);
        }

        /// <summary>
        /// File.ReadAllText throws when the file is missing, so every config file named above must
        /// be present.
        /// </summary>
        private static T Load<T>(string file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(DataPath(file)), Options);
        }
    }
}
