/*
 * Stand-in for the native scnz codec "scnzpp.dll" that ScnzWriter and ScnzReader import. The
 * codec itself is not to be had, so this small replacement does the same work with Debian's
 * libraries: colour (BGRA) to JPEG through libjpeg, depth (16-bit millimetres) through liblz4, or
 * the raw bytes with CompressionType.NoCompression. Each Start keys its set-up by the handle
 * argument until the matching Stop. A failing call returns false (0).
 */
#include <setjmp.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>
#include <lz4.h>

enum { NoCompression = 0, Default = 1 };
enum { FormatBgra = 3 };
enum { MaxCodecs = 16 };

/* The struct layouts of src/Scan/Native. */
typedef struct { int Height, Width, BytesPerPixel, LengthInPixels, BufferSize; } FrameDesc;
typedef struct { float Quality; int WorstCaseColor, WorstCaseDepth, Format; } CompressionParameters;
typedef struct { int Format; } DecompressionParameters;

typedef struct {
  int handle, used, type, quality;
  FrameDesc color, depth;
} Codec;

static Codec compressors[MaxCodecs], decompressors[MaxCodecs];

static Codec *find(Codec *codecs, int handle)
{
  for (int i = 0; i < MaxCodecs; i++)
    if (codecs[i].used && codecs[i].handle == handle) return &codecs[i];
  return NULL;
}

static int start(Codec *codecs, int handle, int type, int format, int quality, FrameDesc color, FrameDesc depth)
{
  Codec *codec = find(codecs, handle);
  for (int i = 0; codec == NULL && i < MaxCodecs; i++)
    if (!codecs[i].used) codec = &codecs[i];
  if (codec == NULL || (type != NoCompression && type != Default) || format != FormatBgra ||
      color.BytesPerPixel != 4 || depth.BytesPerPixel != 2 || color.BufferSize <= 0 || depth.BufferSize <= 0)
    return 0;
  *codec = (Codec){ handle, 1, type, quality, color, depth };
  return 1;
}

static void stop(Codec *codecs, int handle)
{
  Codec *codec = find(codecs, handle);
  if (codec != NULL) codec->used = 0;
}

/* libjpeg reports errors by calling error_exit, which must not return: jump back instead. */
typedef struct { struct jpeg_error_mgr base; jmp_buf failed; } JpegError;

static void jpeg_failed(j_common_ptr info)
{
  longjmp(((JpegError *)info->err)->failed, 1);
}

/* A warning, such as for truncated or corrupt data, fails the call too. */
static void jpeg_warned(j_common_ptr info, int level)
{
  if (level < 0) jpeg_failed(info);
}

/* A JPEG of a w x h image takes at most 6 bytes a pixel of the 16-pixel-aligned image, plus its
 * headers. */
static int jpeg_worst_case(FrameDesc desc)
{
  return ((desc.Width + 15) & ~15) * ((desc.Height + 15) & ~15) * 6 + 2048;
}

static int compress_color(const Codec *codec, const unsigned char *in, unsigned char *out, int *size)
{
  struct jpeg_compress_struct info;
  JpegError error;
  unsigned char *volatile buffer = NULL;
  unsigned long length = 0;
  int ok = 0;
  info.err = jpeg_std_error(&error.base);
  error.base.error_exit = jpeg_failed;
  jpeg_create_compress(&info);
  if (setjmp(error.failed) == 0) {
    jpeg_mem_dest(&info, (unsigned char **)&buffer, &length);
    info.image_width = codec->color.Width;
    info.image_height = codec->color.Height;
    info.input_components = 4;
    info.in_color_space = JCS_EXT_BGRA;
    jpeg_set_defaults(&info);
    jpeg_set_quality(&info, codec->quality, TRUE);
    jpeg_start_compress(&info, TRUE);
    while (info.next_scanline < info.image_height) {
      JSAMPROW row = (JSAMPROW)(in + (size_t)info.next_scanline * codec->color.Width * 4);
      jpeg_write_scanlines(&info, &row, 1);
    }
    jpeg_finish_compress(&info);
    if ((long)length <= jpeg_worst_case(codec->color)) {
      memcpy(out, buffer, length);
      *size = (int)length;
      ok = 1;
    }
  }
  jpeg_destroy_compress(&info);
  free(buffer);
  return ok;
}

static int decompress_color(const Codec *codec, const unsigned char *in, int length, unsigned char *out, int *size)
{
  struct jpeg_decompress_struct info;
  JpegError error;
  int ok = 0;
  info.err = jpeg_std_error(&error.base);
  error.base.error_exit = jpeg_failed;
  error.base.emit_message = jpeg_warned;
  jpeg_create_decompress(&info);
  if (setjmp(error.failed) == 0) {
    jpeg_mem_src(&info, in, (unsigned long)length);
    jpeg_read_header(&info, TRUE);
    info.out_color_space = JCS_EXT_BGRA;
    jpeg_start_decompress(&info);
    if ((int)info.output_width == codec->color.Width && (int)info.output_height == codec->color.Height) {
      while (info.output_scanline < info.output_height) {
        JSAMPROW row = out + (size_t)info.output_scanline * codec->color.Width * 4;
        jpeg_read_scanlines(&info, &row, 1);
      }
      jpeg_finish_decompress(&info);
      *size = codec->color.BufferSize;
      ok = 1;
    }
  }
  jpeg_destroy_decompress(&info);
  return ok;
}

int StartCompressor(int handle, int type, CompressionParameters *parameters, FrameDesc colorDesc, FrameDesc depthDesc)
{
  int quality = (int)(parameters->Quality * 100 + .5f);
  quality = quality < 1 ? 1 : quality > 100 ? 100 : quality;
  if (!start(compressors, handle, type, parameters->Format, quality, colorDesc, depthDesc)) return 0;
  parameters->WorstCaseColor = type == Default ? jpeg_worst_case(colorDesc) : colorDesc.BufferSize;
  parameters->WorstCaseDepth = type == Default ? LZ4_compressBound(depthDesc.BufferSize) : depthDesc.BufferSize;
  return 1;
}

void StopCompressor(int handle)
{
  stop(compressors, handle);
}

int Compress(int handle, const unsigned char *colorBuffer, unsigned char *compressedColorBuffer, int *colorBufferSize,
             const unsigned char *depthBuffer, unsigned char *compressedDepthBuffer, int *depthBufferSize)
{
  const Codec *codec = find(compressors, handle);
  if (codec == NULL || colorBuffer == NULL || depthBuffer == NULL) return 0;
  if (codec->type == NoCompression) {
    memcpy(compressedColorBuffer, colorBuffer, codec->color.BufferSize);
    memcpy(compressedDepthBuffer, depthBuffer, codec->depth.BufferSize);
    *colorBufferSize = codec->color.BufferSize;
    *depthBufferSize = codec->depth.BufferSize;
    return 1;
  }
  int depth = LZ4_compress_default((const char *)depthBuffer, (char *)compressedDepthBuffer,
                                   codec->depth.BufferSize, LZ4_compressBound(codec->depth.BufferSize));
  if (depth <= 0 || !compress_color(codec, colorBuffer, compressedColorBuffer, colorBufferSize)) return 0;
  *depthBufferSize = depth;
  return 1;
}

int StartDecompressor(int handle, int type, DecompressionParameters *parameters, FrameDesc colorDesc, FrameDesc depthDesc)
{
  return start(decompressors, handle, type, parameters->Format, 0, colorDesc, depthDesc);
}

void StopDecompressor(int handle)
{
  stop(decompressors, handle);
}

/* The sizes come in as the compressed sizes and go out as the decoded ones. */
int Decompress(int handle, const unsigned char *compressedColorBuffer, unsigned char *colorBuffer, int *colorBufferSize,
               const unsigned char *compressedDepthBuffer, unsigned char *depthBuffer, int *depthBufferSize)
{
  const Codec *codec = find(decompressors, handle);
  if (codec == NULL || *colorBufferSize <= 0 || *depthBufferSize <= 0) return 0;
  if (codec->type == NoCompression) {
    if (*colorBufferSize != codec->color.BufferSize || *depthBufferSize != codec->depth.BufferSize) return 0;
    memcpy(colorBuffer, compressedColorBuffer, codec->color.BufferSize);
    memcpy(depthBuffer, compressedDepthBuffer, codec->depth.BufferSize);
    return 1;
  }
  int depth = LZ4_decompress_safe((const char *)compressedDepthBuffer, (char *)depthBuffer,
                                  *depthBufferSize, codec->depth.BufferSize);
  if (depth != codec->depth.BufferSize ||
      !decompress_color(codec, compressedColorBuffer, *colorBufferSize, colorBuffer, colorBufferSize)) return 0;
  *depthBufferSize = depth;
  return 1;
}
