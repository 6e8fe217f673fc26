// Stand-in for DOTween: the game only names its namespace; nothing in it is called.
namespace DG.Tweening { }
