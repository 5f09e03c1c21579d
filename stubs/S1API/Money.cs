// Stand-in for S1API, a modding API of the game, which can't be had here: its cash call, handed on to
// the game's money manager.
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;

namespace S1API.Money
{
    public static class Money
    {
        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) =>
            NetworkSingleton<MoneyManager>.Instance.ChangeCashBalance(amount, visualizeChange, playCashSound);
    }
}
