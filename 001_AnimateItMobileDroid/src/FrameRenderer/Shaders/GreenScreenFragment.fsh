#extension GL_OES_EGL_image_external : require
// Keys out pixels near the key colour. SAMPLER_TYPE is replaced by sampler2D or
// samplerExternalOES before compiling.
//
// Colours are compared by hue in the chroma plane (luma removed), so darker and lighter
// shades of the key colour are keyed alike:
// - foregroundLimit (colour tolerance, 0..1): a pixel is keyed when its hue lies within
//   foregroundLimit * 90 degrees of the key colour's hue;
// - backingLimit (grey tolerance, 0..1): a pixel whose saturation, relative to the key
//   colour's, is at or below backingLimit counts as grey and is always kept.
precision mediump float;

varying vec2 textureCoordinate;

uniform SAMPLER_TYPE s_texture;
uniform vec3 keyColorRgb;
uniform float foregroundLimit;
uniform float backingLimit;

const vec3 lumaWeights = vec3(0.299, 0.587, 0.114);

vec2 chroma(vec3 rgb)
{
    float luma = dot(rgb, lumaWeights);
    return vec2(rgb.b - luma, rgb.r - luma);
}

void main()
{
    vec4 texel = texture2D(s_texture, textureCoordinate);

    vec2 pixelChroma = chroma(texel.rgb);
    vec2 keyChroma = chroma(keyColorRgb);

    float pixelSaturation = length(pixelChroma);
    float keySaturation = max(length(keyChroma), 0.0001);

    float cosAngle = dot(pixelChroma, keyChroma) / max(pixelSaturation * keySaturation, 0.0001);
    float hueDistance = acos(clamp(cosAngle, -1.0, 1.0)) / 1.5707963;

    bool isGrey = pixelSaturation / keySaturation <= backingLimit;
    bool isKey = !isGrey && hueDistance <= foregroundLimit;

    gl_FragColor = vec4(texel.rgb, isKey ? 0.0 : texel.a);
}
