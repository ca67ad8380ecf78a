/*
 * Holds one thumbnail texture per building-palette part category as a Unity ScriptableObject
 * asset. The class has no methods and only public Texture2D fields, so it is a data container:
 * textures are assigned in the Inspector on an asset instance, and code holding a reference to
 * that asset reads the field for the category it needs. Related categories share a prefix, with
 * the broader category first and narrower ones joined by an underscore, such as Technic followed
 * by Technic_Brick and Technic_Plate.
 */
using UnityEngine;

namespace Script.UI_Script.BuildingPalette
{
    /// <summary>
    /// Lets an asset of this type be created from the editor's Create menu under the given path;
    /// new assets get the default file name "Data", and order 1 sets where the entry sits in that
    /// menu.
    /// </summary>
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/CategoryThumbnailsManagerScriptableObject", order = 1)]
    public class CategoryThumbnailsManagerScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Each public field is serialized by Unity and shown in the Inspector; a slot with no
        /// texture assigned stays null, so a reader has to expect null for any category. Unity
        /// stores the references by field name, so renaming a field drops the texture already
        /// assigned to it in existing assets, while reordering fields does not.
        /// </summary>
        public Texture2D Brick;
        public Texture2D Brick_Round;
        public Texture2D Cone;
        public Texture2D Brick_Modified;
        public Texture2D Arch;
        public Texture2D Slope;
        public Texture2D Slope_Inverted;
        public Texture2D Wedge;
        public Texture2D Slope_Curved;
        public Texture2D Plate;
        public Texture2D Plate_Round;
        public Texture2D Plate_Modified;
        public Texture2D Bracket;
        public Texture2D Wedge_Plate;
        public Texture2D Tile;
        public Texture2D Tile_Round;
        public Texture2D Tile_Modified;
        public Texture2D Panel;
        public Texture2D Cylinder;
        /// <summary>
        /// Technic is the parent entry and each Technic_ field after it is a subcategory with its
        /// own separate texture slot; a subcategory has no link to the parent's texture.
        /// </summary>
        public Texture2D Technic;
        public Texture2D Technic_Brick;
        public Texture2D Technic_Plate;
        public Texture2D Technic_Liftarm;
        public Texture2D Technic_Panel;
        public Texture2D Technic_Disk;
        public Texture2D Technic_Linker;
        public Texture2D Technic_Pin;
        public Texture2D Technic_Axle;
        public Texture2D Technic_Connector;
        public Texture2D Technic_Link;
        public Texture2D Technic_Steering;
        public Texture2D Technic_Functional;
        public Texture2D Technic_Gear;
        public Texture2D Technic_ShockAbsorber;
        public Texture2D Technic_FlexCable;
        public Texture2D Bar;
        public Texture2D Antenna;
        public Texture2D Dish;
        public Texture2D Hinge;
        public Texture2D DoorAndWindow;
        public Texture2D Door;
        public Texture2D Door_Frame;
        public Texture2D Window;
        public Texture2D Window_GlassAndShutter;
        public Texture2D Building;
        public Texture2D Fence;
        public Texture2D Stairs;
        public Texture2D Support;
        public Texture2D Roof;
        public Texture2D Ladder;
        public Texture2D Crane;
        public Texture2D Object;
        public Texture2D Container;
        public Texture2D EnergyEffect;
        public Texture2D Flag;
        public Texture2D FoodAndDrink;
        public Texture2D Tap;
        public Texture2D Rock;
        public Texture2D Ball;
        public Texture2D Ring;
        public Texture2D Hook;
        public Texture2D Slide;
        public Texture2D ProjectileLauncher;
        public Texture2D Sports;
        public Texture2D Accessory_HumanTool;
        public Texture2D Flexible;
        public Texture2D Chain;
        public Texture2D Hose;
        public Texture2D Hose_Ribbed7mm;
        public Texture2D Hose_Rigid3mm;
        public Texture2D Hose_SoftAxle;
        public Texture2D StringAndNet;
        public Texture2D Functional;
        public Texture2D Turntable;
        public Texture2D Pneumatic;
        public Texture2D StringReelOrWinch;
        public Texture2D Motor_NonElectric;
        public Texture2D Vehicle_AirAndSea;
        public Texture2D Aircraft;
        public Texture2D Cockpit;
        public Texture2D Propeller;
        public Texture2D Tail;
        public Texture2D Wing;
        public Texture2D Boat;
        public Texture2D Vehicle_Land;
        public Texture2D Vehicle_Base;
        public Texture2D Vehicle;
        public Texture2D Vehicle_Mudguard;
        public Texture2D Wheel;
        public Texture2D Wheel_Accessory;
        public Texture2D TireAndTread;
        public Texture2D WheelAndTireAssembly;
        public Texture2D Train;
        public Texture2D Train_Track;
        public Texture2D RidingCycle;
        public Texture2D RoadSign;
        public Texture2D WindScreen;
        public Texture2D Baseplate;
        public Texture2D Baseplate_Road;
        public Texture2D Baseplate_Raised;
        public Texture2D Animal;
        public Texture2D Animal_Accessory;
        public Texture2D Animal_Air;
        public Texture2D Animal_BodyPart;
        public Texture2D Animal_Dinosaur;
        public Texture2D Animal_Land;
        public Texture2D Animal_Water;
        public Texture2D Plant;
        public Texture2D Plant_Tree;
        /// <summary>
        /// The minifigure and mini-doll fields mix both prefixes within one run, so the field order
        /// here does not group them by prefix.
        /// </summary>
        public Texture2D Minifigure_Head;
        public Texture2D Minifigure_Hair;
        public Texture2D Minifigure_Head_Modified;
        public Texture2D Minifigure_Headgear;
        public Texture2D Minifigure_HeadgearAccessory;
        public Texture2D MiniDoll_Head;
        public Texture2D MiniDoll_Hair;
        public Texture2D Minifigure_Body;
        public Texture2D Minifigure_Torso;
        public Texture2D Minifigure_TorsoAssembly;
        public Texture2D Minifigure_BodyPart;
        public Texture2D Minifigure_BodyWear;
        public Texture2D MiniDoll_TorsoAssembly;
        public Texture2D MiniDoll_BodyPart;
        public Texture2D Minifigure_Legs;
        public Texture2D Minifigure_Legs_Modified;
        public Texture2D MiniDoll_LegAssembly;
        public Texture2D MinifigureAccessories;
        public Texture2D Minifigure_Utensil;
        public Texture2D Minifigure_Weapon;
        public Texture2D Minifigure_Shield;
        public Texture2D Friends;
        public Texture2D BuildableFigure;
        public Texture2D Bionicle;
        public Texture2D Bionicle_Mask;
        public Texture2D HeroFactory;
        public Texture2D LargeFigurePart;
        public Texture2D Technic_FigureAccessory;
        public Texture2D Electric;
        public Texture2D Electric_BatteryBox;
        public Texture2D Electric_LightAndSound;
        public Texture2D Electric_Motor;
        public Texture2D Electric_Programmable;
        public Texture2D Electric_Train;
        /// <summary>
        /// RetiredAndMiscellaneous closes the main list; the fields after the blank line form a
        /// separate group.
        /// </summary>
        public Texture2D RetiredAndMiscellaneous;

        /// <summary>
        /// A separate group with no shared prefix; like every other field, each is an independent
        /// slot that holds nothing until a texture is assigned on the asset.
        /// </summary>
        public Texture2D Arm;
        public Texture2D Belville;
        public Texture2D Conveyor;
        public Texture2D Electronics;
        public Texture2D Fabuland;
        public Texture2D Garage;
        public Texture2D Homemaker;
        public Texture2D Magnet;
        public Texture2D Monorail;
        public Texture2D Scala;
        public Texture2D TrackSystem;
    }

}
