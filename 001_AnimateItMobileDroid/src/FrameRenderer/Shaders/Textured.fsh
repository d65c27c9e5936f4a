#extension GL_OES_EGL_image_external : require
// Draws the texture with a constant alpha. SAMPLER_TYPE is replaced by sampler2D or
// samplerExternalOES before compiling.
precision mediump float;

varying vec2 textureCoordinate;

uniform SAMPLER_TYPE s_texture;
uniform float alpha;

void main()
{
    vec4 texel = texture2D(s_texture, textureCoordinate);
    gl_FragColor = vec4(texel.rgb, texel.a * alpha);
}
