/*
 * Defines the class enumeration with explicit integer values from 0 through 31, so each class
 * keeps a fixed number that does not depend on member order.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RollOfTheScout.Patches;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// 职业类型枚举。
    /// </summary>
    public enum ClassType
    {
        /// <summary>
        /// None is the zero value, so a default-initialized ClassType reads as None until a class
        /// is assigned.
        /// </summary>
        None        = 0,
        Explorer    = 1,
        Leader      = 2,
        Logistician = 3,
        Doctor      = 4,
        Assassin    = 5,
        Pandora     = 6,
        Necromancer = 7,
        M           = 8,
        Savage      = 9,
        Scout       = 10,
        StandardBearer = 11,
        Dancer = 12,
        Veltavan = 13,
        Saint = 14,
        Mage = 15,
        Challenger = 16,
        MasterChef = 17,
        Cook = 18,
        Pacifist = 19,
        Hamster = 20,
        Firefighter = 21,
        Narcissist = 22,
        LoneWolf = 23,
        Gunner = 24,
        Band = 25,
        MilesSoul = 26,
        Qu = 27,
        Astronaut = 28,
        Langwang = 29,
        Programmer = 30,
        ATacv = 31,
    }
}
