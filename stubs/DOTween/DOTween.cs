// Stand-in for DOTween (placeholder until the tween engine is written).
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
