RHC.exe -port 1 -level 1 -flash "MatterhornRTS5420.bin"
