// Stand-in for DOTween: CutsceneSpeakerSide.cs imports this namespace and uses nothing from it.
namespace DG.Tweening
{
}
