/*
 * Wraps a fixed true value in a toolkit value-changed message.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PrireTix.Services;

public sealed class AppDataChangedMessage : ValueChangedMessage<bool>
{
    public AppDataChangedMessage()
        : base(true)
    {
    }
}
