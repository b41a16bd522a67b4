/*
 * Mirror surface: reflects the view ray about the surface normal and looks the result up in the
 * baked environment cube map. InverseWorld is the transposed inverse of World, used for normals.
 * It is declared 3x3: Entity writes it with SetValueTranspose, whose 3x3 layout is the one the
 * shader reads, while a float4x4 cut down to its 3x3 part becomes a 4x3 parameter that the
 * transposed write scrambles.
 */
#if OPENGL
#define VS_SHADERMODEL vs_3_0
#define PS_SHADERMODEL ps_3_0
#else
#define VS_SHADERMODEL vs_4_0_level_9_1
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 World;
float4x4 View;
float4x4 Projection;
float3x3 InverseWorld;
float3 CameraPosition;
texture EnvironmentMap;

samplerCUBE EnvironmentSampler = sampler_state
{
    Texture = <EnvironmentMap>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float3 WorldPosition : TEXCOORD0;
    float3 Normal : TEXCOORD1;
};

VertexShaderOutput MainVS(float4 position : POSITION0, float3 normal : NORMAL0)
{
    VertexShaderOutput output;
    float4 worldPosition = mul(float4(position.xyz, 1), World);
    output.Position = mul(mul(worldPosition, View), Projection);
    output.WorldPosition = worldPosition.xyz;
    output.Normal = mul(normal, InverseWorld);
    return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR0
{
    float3 view = normalize(input.WorldPosition - CameraPosition);
    float3 reflected = reflect(view, normalize(input.Normal));
    return float4(texCUBE(EnvironmentSampler, reflected).rgb, 1);
}

technique Reflect
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
