/*
 * Gathers serialized references to the parts of the merchant screen: goods layout, service
 * entries, merchant character, card tooltip helper, service resizer and back button. It exposes
 * each through a getter, so other code can reach them all from this one component.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class MerchantScreenContent : MonoBehaviour
{
    [SerializeField] private LayoutGroup goodsContainer;
    [SerializeField] private List<MerchantServiceUI> serviceUIs;
    [SerializeField] private MerchantCharacterUI character;
    [SerializeField] private CardTooltipHelper cardTooltipHelper;
    [SerializeField] private TransformResizer serviceTransformResizer;
    [SerializeField] private GameUISelectableButton backButton;

    public LayoutGroup GoodsContainer { get => this.goodsContainer; }
    public List<MerchantServiceUI> ServiceUIs { get => this.serviceUIs; }
    public MerchantCharacterUI Character { get => this.character; }
    public CardTooltipHelper CardTooltipHelper { get => this.cardTooltipHelper; }
    public TransformResizer ServiceTransformResizer { get => this.serviceTransformResizer; }
    public GameUISelectableButton BackButton { get => this.backButton; }
}
