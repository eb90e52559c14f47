/*
 * Names the audio lines a script action can refer to: microphone, main volume, Bluetooth
 * microphone and headphone, and an MP3 player.
 */
namespace PelteMex.AseAtom
{
    using PelteMex.AseCore.Engine;
    using PelteMex.Core;

    public enum ActionAudioLine
    {
        Microphone,
        MainVolume,
        BluetoothMicrophone,
        BluetoothHeadphone,
        Mp3Player
    }
}
