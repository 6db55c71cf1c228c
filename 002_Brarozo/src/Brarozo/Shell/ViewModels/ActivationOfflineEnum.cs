/*
 * Two offline activation choices: SendFile as 0, SaveFile as 1.
 */
namespace Brarozo.Shell.ViewModels {
    public enum ActivationOfflineEnum : int {
        SendFile = 0,
        SaveFile = 1,
    }
}
