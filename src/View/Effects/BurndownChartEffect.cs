/*
 * Pixel-shader effect for the burndown chart. One PixelShader, loaded once from a pack URI into
 * this assembly's resources, is shared by all instances. Each instance feeds it an Input brush on
 * sampler register 0 and a Ratio vector on constant register 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace ScrumBoard.View.Effects
{
    public class BurndownChartEffect : ShaderEffect
    {
        private static PixelShader _pixelShader = new PixelShader();
        static BurndownChartEffect()
        {
            _pixelShader.UriSource = MakePackUri("View/Effects/BurndownChart.fx.ps");
        }

        public BurndownChartEffect()
        {
            PixelShader = _pixelShader;
            // Pushes the initial Input value to the shader, since no change callback has fired
            // yet.
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Vector Ratio
        {
            get { return (Vector)GetValue(RatioProperty); }
            set { SetValue(RatioProperty, value); }
        }

        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(BurndownChartEffect), 0);
        public static readonly DependencyProperty RatioProperty = DependencyProperty.Register("Ratio", typeof(Vector), typeof(BurndownChartEffect),
        new UIPropertyMetadata(new Vector(0.0, 0.0), PixelShaderConstantCallback(0)));


        // Creates a pack URI for the resource in the assembly used to load the shader.
        private static Uri MakePackUri(string relativeFile)
        {
            System.Reflection.Assembly a = typeof(BurndownChartEffect).Assembly;
            string assemblyShortName = a.ToString().Split(',')[0];
            string uriString = "pack://application:,,,/" + assemblyShortName + ";component/" + relativeFile;
            return new Uri(uriString);
        }
    }
}
