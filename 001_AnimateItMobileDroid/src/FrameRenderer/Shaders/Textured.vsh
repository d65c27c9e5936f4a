// Vertex shader shared by the textured and green screen passes: places the quad by the
// model-view matrix and hands the texture coordinate on to the fragment shader.
attribute vec4 position;
attribute vec4 inputTextureCoordinate;

uniform mat4 modelView;

varying vec2 textureCoordinate;

void main()
{
    gl_Position = modelView * position;
    textureCoordinate = inputTextureCoordinate.xy;
}
