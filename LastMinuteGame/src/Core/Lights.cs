/*
 * Holds a sun and a list of point lights for each of the two split-screen players, and writes one
 * player's set into a shader's named parameters before a mesh is drawn. Entity.DrawModel calls
 * SetUp for every effect it draws, so Day and Night take hold on the next draw simply by changing
 * the shared light objects that SetUp reads. Sun and PointLights1 belong to player one, and Sun2
 * and PointLights2 belong to player two.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Core
{
    public class Lights
    {
        public SunLight Sun { get; set; }
        public SunLight Sun2 { get; set; }
        public List<PointLight> PointLights1 { get; set; }
        public List<PointLight> PointLights2 { get; set; }

        /// <summary>
        /// The sun parameters are written only for players One and Two. Any other PlayerIndex takes
        /// its point-light count from PointLights2 but fills none of the arrays, so those arrays
        /// stay zeroed.
        /// </summary>
        public void SetUp(Effect effect, PlayerIndex player)
        {
            switch (player)
            {
                case PlayerIndex.One:
                    effect.Parameters["SunLightColor"]
                          .SetValue(Sun.Color.ToVector3());
                    effect.Parameters["SunLightDirection"]
                          .SetValue(Sun.Direction);
                    effect.Parameters["SunLightIntensity"]
                          .SetValue(Sun.Intensity);
                    break;
                case PlayerIndex.Two:
                    effect.Parameters["SunLightColor"]
                          .SetValue(Sun2.Color.ToVector3());
                    effect.Parameters["SunLightDirection"]
                          .SetValue(Sun2.Direction);
                    effect.Parameters["SunLightIntensity"]
                          .SetValue(Sun2.Intensity);
                    break;
            }

            var positions = effect.Parameters["PointLightPosition"];
            var colors = effect.Parameters["PointLightColor"];
            var intensities = effect.Parameters["PointLightIntensity"];
            var radii = effect.Parameters["PointLightRadius"];
            var maxLightsRendered = effect.Parameters["MaxLightsRendered"];

            // At most 20 point lights reach the shader, taken in list order. With 25 lights in the
            // list, only the first 20 are sent and MaxLightsRendered is set to 20. With 3 lights,
            // 3 entries are sent and MaxLightsRendered is 3.
            int count = player == PlayerIndex.One ? MathHelper.Min(PointLights1.Count, 20) : MathHelper.Min(PointLights2.Count, 20);
            maxLightsRendered.SetValue(count);

            // The arrays are sized to count rather than 20, so each parameter receives only the
            // filled entries.
            var pointLightPositions = new Vector3[count];
            var pointLightColors = new Vector3[count];
            var pointLightIntensities = new float[count];
            var pointLightRadii = new float[count];
            switch (player)
            {
                case PlayerIndex.One:
                    for (int i = 0; i < count; i++)
                    {
                        pointLightPositions[i] = PointLights1[i].Position;
                        pointLightColors[i] = PointLights1[i].Color.ToVector3();
                        pointLightIntensities[i] = PointLights1[i].Intensity;
                        pointLightRadii[i] = PointLights1[i].Radius;
                    }
                    break;
                case PlayerIndex.Two:
                    for (int i = 0; i < count; i++)
                    {
                        pointLightPositions[i] = PointLights2[i].Position;
                        pointLightColors[i] = PointLights2[i].Color.ToVector3();
                        pointLightIntensities[i] = PointLights2[i].Intensity;
                        pointLightRadii[i] = PointLights2[i].Radius;
                    }
                    break;
            }

            // The four arrays share indices: entry i in each array describes the same light.
            positions.SetValue(pointLightPositions);
            colors.SetValue(pointLightColors);
            intensities.SetValue(pointLightIntensities);
            radii.SetValue(pointLightRadii);
        }

        /// <summary>
        /// Changes only the color and intensity of the shared light objects. Directions, positions
        /// and radii are kept, so switching back and forth never moves a light.
        /// </summary>
        public void Day()
        {
            Sun.Color = new Color(144, 158, 159);
            Sun.Intensity = 0.1f;
            Sun2.Color = new Color(144, 158, 159);
            Sun2.Intensity = 0.1f;
            foreach (var light in PointLights1)
            {
                light.Intensity = 1.5f;
            }
            foreach (var light in PointLights2)
            {
                light.Intensity = 1.5f;
            }
        }

        /// <summary>
        /// Both suns turn blue at intensity 0.001 and every point light drops to 0.01, against 0.1
        /// and 1.5 in Day.
        /// </summary>
        public void Night()
        {
            Sun.Color = Color.Blue;
            Sun.Intensity = 0.001f;
            Sun2.Color = Color.Blue;
            Sun2.Intensity = 0.001f;
            foreach (var light in PointLights1)
            {
                light.Intensity = 0.01f;
            }
            foreach (var light in PointLights2)
            {
                light.Intensity = 0.01f;
            }
        }
    }
}
