// Stand-in for Yitter.IdGenerator (not served by the registry here): unique, increasing long ids made from the
// milliseconds since 2020 and a sequence, so ids also keep increasing across restarts.
namespace Yitter.IdGenerator;

public static class YitIdHelper
{
    private static readonly DateTime Epoch = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static long _last;

    public static long NextId()
    {
        var now = (DateTime.UtcNow - Epoch).Ticks / TimeSpan.TicksPerMillisecond << 12;
        long last, next;
        do
        {
            last = Interlocked.Read(ref _last);
            next = Math.Max(now, last + 1);
        } while (Interlocked.CompareExchange(ref _last, next, last) != last);
        return next;
    }
}
