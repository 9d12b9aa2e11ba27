RHC.exe -port 1 -level 2 -flash "MatterhornRTS5411.bin"
