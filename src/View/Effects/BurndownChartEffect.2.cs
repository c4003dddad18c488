using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace ScrumBoard.View.Effects
{
    /// <summary>
    /// Applies the pixel shader compiled into the ScrumBoard assembly resources.
    /// </summary>
    public class BurndownChartEffect : ShaderEffect
    {
        public BurndownChartEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("pack://application:,,,/ScrumBoard;component/chartShader1.cso");

            this.PixelShader = pixelShader;
        }
    }
}
