/*
 * Lighting effect of the static models (built by LightingModelProcessor): the model's Texture lit
 * by one sun and up to 20 point lights (diffuse plus a specular highlight seen from
 * CameraPosition), tinted by SelectedColor. skinnedShader.fx includes this file with SKINNED
 * defined to reuse the parameters and the pixel shader.
 */
#if OPENGL
#define VS_SHADERMODEL vs_3_0
#define PS_SHADERMODEL ps_3_0
#else
#define VS_SHADERMODEL vs_4_0_level_9_3
#define PS_SHADERMODEL ps_4_0_level_9_3
#endif

#define MAX_LIGHTS 20

float4x4 World;
float4x4 WorldViewProj;
float3 SelectedColor;
float3 CameraPosition;

float3 SunLightColor;
float3 SunLightDirection;
float SunLightIntensity;

float3 PointLightPosition[MAX_LIGHTS];
float3 PointLightColor[MAX_LIGHTS];
float PointLightIntensity[MAX_LIGHTS];
float PointLightRadius[MAX_LIGHTS];
int MaxLightsRendered;

texture Texture;

sampler TextureSampler = sampler_state
{
    Texture = <Texture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

struct LitVertex
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 WorldPosition : TEXCOORD1;
    float3 Normal : TEXCOORD2;
};

// position and normal are in the mesh's own space.
LitVertex Transform(float4 position, float3 normal, float2 texCoord)
{
    LitVertex output;
    output.Position = mul(position, WorldViewProj);
    output.TexCoord = texCoord;
    output.WorldPosition = mul(position, World).xyz;
    output.Normal = mul(normal, (float3x3)World);
    return output;
}

// Lambert diffuse plus a Blinn-Phong highlight; point lights fade out to zero at their radius.
float4 LitPS(LitVertex input) : COLOR0
{
    float4 texel = tex2D(TextureSampler, input.TexCoord);
    float3 n = normalize(input.Normal);
    float3 toEye = normalize(CameraPosition - input.WorldPosition);

    float3 sunLight = -SunLightDirection;
    float3 light = SunLightColor * SunLightIntensity * (0.5 + saturate(dot(n, sunLight)));
    float3 specular = SunLightColor * SunLightIntensity * pow(saturate(dot(n, normalize(sunLight + toEye))), 32);

    [unroll]
    for (int i = 0; i < MAX_LIGHTS; i++)
    {
        if (i < MaxLightsRendered)
        {
            float3 toLight = PointLightPosition[i] - input.WorldPosition;
            float distance = length(toLight);
            float3 l = toLight / distance;
            float fade = saturate(1 - distance / PointLightRadius[i]);
            float3 radiance = PointLightColor[i] * PointLightIntensity[i] * fade * fade;
            light += radiance * saturate(dot(n, l));
            specular += radiance * pow(saturate(dot(n, normalize(l + toEye))), 32);
        }
    }

    return float4((texel.rgb * light + specular) * SelectedColor, texel.a);
}

#ifndef SKINNED
LitVertex LitVS(float4 position : POSITION0, float3 normal : NORMAL0, float2 texCoord : TEXCOORD0)
{
    return Transform(position, normal, texCoord);
}

technique Lit
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL LitVS();
        PixelShader = compile PS_SHADERMODEL LitPS();
    }
};
#endif
