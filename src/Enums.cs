/*
 * Enumerations for sprite kinds, sound effects, music tracks, screen sides and cheat types.
 */
using System;

namespace BrariRa.Pong
{
    public enum SpriteType
    {
        Static,
        LoopingFilmStrip,
        LoopingFlipBook,
        FilmStripAnimation,
        FlipBookAnimation,
    }

    public enum SoundFX
    {
        BallOnBall,
        BallSpawn,
        BallOnPaddle,
        PowerupSpawn,
        HealPowerup,
        DoubleDamagePowerup,
        ExtensionPowerup,
        PlanetExplosion1,
        PlanetExplosion2,
        PlanetExplosion3,
        ExtensionPowerdown,
        Pause,
        MenuNavigate,
        MenuSelect,
        GameOver,
        Ready,
        IntroReticle,
        IntroWhooshing
    }

    public enum Bgm
    {
        MenuAndLobby,
        Game
    }

    /// <summary>
    /// The flag bits combine with bitwise OR; for example, Top | Left gives 0x0005, and All is
    /// 0x000F.
    /// </summary>
    [Flags]
    public enum Sides
    {
        None = 0x0000,
        Top = 0x0001,
        Bottom = 0x0002,
        Left = 0x0004,
        Right = 0x0008,
        All = Top | Bottom | Left | Right
    }

    /// <summary>
    /// Each value is a key in Cheats.CheatList with its own 16-button code.
    /// </summary>
    public enum CheatType
    {
        YoDawg,
        Heal,
        Fire,
        PetHeads,
        Extend,
        BallStorm,
        Team,
    }
}
